/*
 * Draws a small shadowless frame filled with the primary accent colour around one centered,
 * single-line label. The Tag's Text and TextColor properties pass straight through to that label.
 */
using Xamarin.Forms;
using XamForms.Controls;
using Color = Xamarin.Forms.Color;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace Bririvo.Controls
{
    public class Tag : Frame
    {
        private Label _textLabel;

        public Tag()
        {
            HasShadow = false;

            // The label must exist before TextColor is set below, because that setter writes to
            // it.
            this._textLabel = new Label
            {
                Style = Styles.GetStyle(Styles.Name.LabelMicro),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };

            Content = _textLabel;

            // Start alignment lets the tag shrink to the width of its text instead of filling the
            // row.
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
            Padding = 5;
            BackgroundColor = Styles.Colors.PrimaryAccent;
            TextColor = Color.White;
        }

        public string Text
        {
            get
            {
                return _textLabel.Text;
            }
            set
            {
                _textLabel.Text = value;
            }
        }

        public Color TextColor
        {
            get
            {
                return _textLabel.TextColor;
            }
            set
            {
                _textLabel.TextColor = value;
            }
        }
    }
}
