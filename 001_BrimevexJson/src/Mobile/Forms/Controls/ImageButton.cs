/*
 * Turns an Image into a tappable control. A TapGestureRecognizer on the view raises Clicked,
 * Source passes straight through to the inner Image, and CommandParameter is a bindable property
 * so bindings can set it.
 */
namespace Brimevex.Mobile.Forms.Controls
{
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// An image that raises Clicked when tapped and carries a CommandParameter for the handler.
    /// </summary>
    public class ImageButton : ContentView
    {
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton));

        private readonly Image _image = new Image();

        public event EventHandler Clicked;

        public ImageButton()
        {
            Content = _image;
            var tap = new TapGestureRecognizer();
            // Clicked gets this control as sender rather than the recognizer, and empty args, so a
            // handler reads CommandParameter from sender.
            tap.Tapped += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public ImageSource Source
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
