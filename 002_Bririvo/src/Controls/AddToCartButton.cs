/*
 * Shows a booking button that saves the given item to the local cart on its first tap. It then
 * swaps its handler so that later taps open the cart page. A type of "Employee" selects the
 * appointment wording, and any other type gets the examination wording.
 */
using System;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class AddToCartButton : ContentView
	{
		private string _type;
		private int _id;
		private string _title;
		private string _subtitle;
		private string _imageUrl;

		public AddToCartButton(string type, int id, string title, string subtitle, string imageUrl)
		{
			_type = type;
			_id = id;
			_title = title;
			_subtitle = subtitle;
			_imageUrl = imageUrl;
			var button = new Button()
			{
				Text = $"Записаться на {(type == "Employee" ? "приём" : "исследование")}",
				Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
			};
			button.Clicked += Button_Clicked;
			Content = button;
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			var button = (Button)sender;
			await App.Db.SaveToCartAsync(new Data.Db.CartItem()
			{
				Type = _type,
				Id = _id,
				Title = _title,
				Subtitle = _subtitle,
				ImageUrl = _imageUrl
			});
			// The save handler is detached first, so later taps only navigate and never save a
			// duplicate.
			button.Clicked -= Button_Clicked;
			button.Clicked += async (sender1, e1) =>
			{
				await Navigation.PushAsync(new Pages.ConsultationCart());
			};
			button.Text = "Оформить заявку";
		}
	}
}
