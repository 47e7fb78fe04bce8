/*
 * Shows a button whose text reflects how many items are in the cart; a tap opens the cart page
 * when it has items, and the consultation form otherwise. UpdateAsync shows a loading indicator,
 * reloads the items, sets the text and then puts the button back. The tap handler reads
 * _cartItems, which only UpdateAsync fills, so with updateOnInit false the caller must run
 * UpdateAsync first.
 */
using System.Linq;
using System.Threading.Tasks;
using Brimevex.Global;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class ConsultationButton : ContentView
	{
		private Button _button;

		public ConsultationButton(bool updateOnInit = true)
		{
			Padding = new Thickness(Styles.Padding, Styles.Padding / 2);
			_button = new Button()
			{
				Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
			};
			_button.Clicked += async (sender, e) =>
			{
				if (_cartItems.Any())
				{
					await Navigation.PushAsync(new Pages.ConsultationCart());
				}
				else
				{
					await Navigation.PushAsync(new Pages.ConsultationForm());
				}
			};
			if (updateOnInit)
			{
				UpdateAsync();
			}
		}

		private System.Collections.Generic.List<Data.Db.CartItem> _cartItems;

		public async Task UpdateAsync()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				Content = new LoadingIndicator();
			});

			_cartItems = await App.Db.GetCartItemsAsync();
			// Example: one item gives "Выбран 1" because the suffix is null; for more items "о" is
			// appended, and TextHelpers.Case picks the noun form for the count.
			if (_cartItems.Any()) _button.Text = $"Выбран{(_cartItems.Count > 1 ? "о" : null)} {_cartItems.Count} {TextHelpers.Case(_cartItems.Count, "специалист", "специалиста", "специалистов")}";
			else _button.Text = "Записаться без выбора специалистов";

			Device.BeginInvokeOnMainThread(() =>
			{
				Content = _button;
			});
		}
	}
}
