/*
 * Builds a booking panel for either an employee or a diagnostic. It loads the saved cart items and
 * schedules, picks the earliest available slot starting more than two hours from now, and shows
 * that slot above a single button. The button's first tap adds the item to the local cart
 * database; taps after that open the cart page. Both constructors start InitAsync without awaiting
 * it, so the view has no content until loading finishes and the layout is assigned on the main
 * thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brimevex.Global;
using Xamarin.Forms;
using Bririvo.WebApi.Shared.Data.Model;
using static Bririvo.Data.Repository.Schedules;

namespace Bririvo.Controls
{
	public class AddToCart : ContentView
	{
		private Employee _employee;
		private Diagnostic _diagnostic;

		private Brimevex.Mobile.Data.DataContainer<System.Collections.Generic.List<EmployeeSchedule>> _employeeSchedules;
		private Brimevex.Mobile.Data.DataContainer<System.Collections.Generic.List<DiagnosticSchedule>> _diagnosticSchedules;

		private EmployeeSchedule _nearestEmployeeSchedule;
		private DiagnosticSchedule _nearestDiagnosticSchedule;

		private System.Collections.Generic.List<Data.Db.CartItem> _cartItems;
		private bool _isInCart;

		public AddToCart(Employee employee)
		{
			_employee = employee;
			InitAsync();
		}

		public AddToCart(Diagnostic diagnostic)
		{
			_diagnostic = diagnostic;
			InitAsync();
		}

		private async Task InitAsync()
		{
			_cartItems = await App.Db.GetCartItemsAsync();
			if (_employee != null)
			{
				// The match needs both Id and Type, so an employee and a diagnostic that share an
				// Id are told apart.
				_isInCart = _cartItems.Any(o => (o.Id == _employee.Id) && (o.Type == "Employee"));
				_employeeSchedules = await GetListByEmployee(_employee.Id, false);
				// A non-consulting employee with no schedules returns here before Content is ever
				// set, so the control stays empty.
				if (!_employee.IsConsult && _employeeSchedules?.Data?.Any() != true) return;
				if ((_employeeSchedules != null) && (_employeeSchedules.Data != null) && _employeeSchedules.Data.Any())
				{
					// Example: at 10:00, available slots at 11:00 and 13:00 give 13:00, because
					// 11:00 is not after 12:00; if nothing qualifies the result is null.
					_nearestEmployeeSchedule = _employeeSchedules.Data.Where(o => o.IsAvailable && o.From > DateTime.Now.AddHours(2)).OrderBy(o => o.From).FirstOrDefault();
				}
			}
			else if (_diagnostic != null)
			{
				_isInCart = _cartItems.Any(o => (o.Id == _diagnostic.Id) && (o.Type == "Diagnostic"));
				_diagnosticSchedules = await GetListByDiagnostic(_diagnostic.Id, false);
				if (!_diagnostic.IsConsult && _diagnosticSchedules?.Data?.Any() != true) return;
				if ((_diagnosticSchedules != null) && (_diagnosticSchedules.Data != null) && _diagnosticSchedules.Data.Any())
				{
					_nearestDiagnosticSchedule = _diagnosticSchedules.Data.Where(o => o.IsAvailable && o.From > DateTime.Now.AddHours(2)).OrderBy(o => o.From).FirstOrDefault();
				}
			}
			var button = new Button()
			{
				Text = _isInCart ? "Оформить заявку" : $"Записаться на {(_employee != null ? "приём" : "исследование")}",
				Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
			};
			// The handler reads _isInCart at tap time, so once the save flips it, later taps
			// navigate instead of saving again.
			button.Clicked += async (sender, e) =>
			{
				if (_isInCart)
				{
					await Navigation.PushAsync(new Pages.ConsultationCart());
				}
				else
				{
					if (_employee != null)
					{
						await App.Db.SaveToCartAsync(new Data.Db.CartItem()
						{
							Type = "Employee",
							Id = _employee.Id,
							Title = _employee.FullName,
							Subtitle = _employee.Position,
							ImageUrl = _employee.ImageUrl
						});
					}
					else if (_diagnostic != null)
					{
						await App.Db.SaveToCartAsync(new Data.Db.CartItem()
						{
							Type = "Diagnostic",
							Id = _diagnostic.Id,
							Title = _diagnostic.Name,
							ImageUrl = _diagnostic.ImageUrl
						});
					}
					_isInCart = true;
					button.Text = "Оформить заявку";
				}					
			};
			// Only one of the two nearest slots can be set, because the constructors fill only one
			// model.
			DateTime? nearestDate = _nearestEmployeeSchedule?.From ?? _nearestDiagnosticSchedule?.From;
			Device.BeginInvokeOnMainThread(() =>
			{
				// With no slot the second label asks the user to check by phone; otherwise it
				// shows the pretty date difference, or a "dd MMMM в HH:mm" format when the helper
				// returns null.
				Content = new StackLayout()
				{
					Children =
					{
						new Label()
						{
							Text = $"Ближайшая запись -"
						},
						new Label()
						{
							Text = nearestDate == null ? "уточняйте по телефону" : DateHelpers.GetPrettyDateDifference((DateTime)nearestDate, true) ?? ((DateTime)nearestDate).ToString("dd MMMM в HH:mm"),
							FontSize = 24
						},
						button
					}
				};
			});
		}
	}
}
