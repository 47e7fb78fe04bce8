/*
 * A thin banner that stays hidden with zero height until ShowWarning or ShowInfo opens it.
 * ShowWarning uses an orange background and ShowInfo uses the themed one. Both show white, centred
 * micro text at 18 units high, and Hide collapses the banner again. Each method posts its changes
 * through Device.BeginInvokeOnMainThread, so they take effect after the call returns.
 */
using Xamarin.Forms;
using FormsLabel = Xamarin.Forms.Label;

namespace Bririvo.Controls
{
	public class MessagePanel : ContentView
	{
		#region Public Constructors

		public MessagePanel()
		{
			_textLabel = new FormsLabel {
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(FormsLabel)),
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White
			};

			IsVisible = false;
			Padding = 2;
			// Zero height together with IsVisible false keeps the closed banner from taking any
			// space in the layout.
			HeightRequest = 0;
			VerticalOptions = LayoutOptions.Start;
			Content = _textLabel;
		}

		#endregion Public Constructors

		#region Public Methods

		public void ShowWarning(string text)
		{
			Device.BeginInvokeOnMainThread(() => {
				IsVisible = true;
				BackgroundColor = Color.Orange;
				HeightRequest = _openHeight;
				_textLabel.IsVisible = true;
				_textLabel.TextColor = Color.White;
				_textLabel.Text = text;
			});
		}

		public void ShowInfo(string text)
		{
			Device.BeginInvokeOnMainThread(() => {
				IsVisible = true;
				BackgroundColor = Styles.Colors.MessagePanelBackground;
				HeightRequest = _openHeight;
				_textLabel.IsVisible = true;
				_textLabel.TextColor = Color.White;
				_textLabel.Text = text;
			});
		}

		public void Hide()
		{
			Device.BeginInvokeOnMainThread(() => {
				_textLabel.IsVisible = false;
				IsVisible = false;
				HeightRequest = 0;
			});
		}

		#endregion Public Methods

		#region Private Fields

		private FormsLabel _textLabel;
		/// <summary>
		/// The height applied by both Show methods; Hide resets it to 0.
		/// </summary>
		private int _openHeight = 18;
		#endregion Private Fields
	}
}
