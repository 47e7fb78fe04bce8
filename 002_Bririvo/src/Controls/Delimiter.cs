/*
 * Draws a full-width, one-unit-high light gray line for separating content.
 */
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class Delimiter : ContentView
	{
		public Delimiter()
		{
			Content = new BoxView
			{
				BackgroundColor = Styles.Colors.LightGray,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1
			};
		}
	}
}
