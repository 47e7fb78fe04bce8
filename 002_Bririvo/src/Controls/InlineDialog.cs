/*
 * A centred white card with no shadow, 360 wide, with a light gray border. Both its padding and
 * corner radius use Styles.Padding.
 */
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class InlineDialog : Frame
	{
		#region Public Constructors

		public InlineDialog()
		{
			HorizontalOptions = LayoutOptions.Center;
			VerticalOptions = LayoutOptions.Center;
			Padding = Styles.Padding;
			CornerRadius = Styles.Padding;
			WidthRequest = 360;
			HasShadow = false;
			BackgroundColor = Color.White;
			BorderColor = Styles.Colors.LightGray;
		}

		#endregion Public Constructors
	}
}
