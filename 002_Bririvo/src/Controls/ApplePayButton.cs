/*
 * A BoxView that fills its layout, 30 units tall by default, with a click event that outside code
 * raises.
 */
using System;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class ApplePayButton : BoxView
	{
		public ApplePayButton()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			HeightRequest = 30;

		}

		public event EventHandler Clicked;

		/// <summary>
		/// Passes the caller's sender and args on unchanged, and does nothing when there are no
		/// subscribers.
		/// </summary>
		public void RaiseClicked(object sender, EventArgs e)
		{
			this.Clicked?.Invoke(sender, e);
		}
	}
}
