namespace Brimevex.Mobile.Forms.Controls
{
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// A label that raises Clicked when tapped.
    /// </summary>
    public class ClickableLabel : Label
    {
        public event EventHandler Clicked;

        public ClickableLabel()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }
    }
}
