namespace Brimevex.Mobile.Forms.Controls
{
    using Xamarin.Forms;

    /// <summary>
    /// A button showing Source as an icon on the chosen side of its text.
    /// </summary>
    public class ButtonWithIcon : Button
    {
        /// <summary>
        /// Same order as ButtonContentLayout.ImagePosition.
        /// </summary>
        public enum IconPosition
        {
            Left,
            Top,
            Right,
            Bottom
        }

        public ButtonWithIcon(IconPosition position)
        {
            ContentLayout = new ButtonContentLayout((ButtonContentLayout.ImagePosition)position, 10);
        }

        public ImageSource Source
        {
            get { return ImageSource; }
            set { ImageSource = value; }
        }
    }
}
