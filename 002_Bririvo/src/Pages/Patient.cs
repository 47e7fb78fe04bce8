/*
 * Builds the patient's home page: a menu of nine sections over a contract bar that stays hidden
 * until contract data arrives. Each menu item holds a factory lambda, so a section page is only
 * created from that lambda and never while this page is built. On every appearance, OnAppearing
 * fetches the contract in the background and hands it to ShowContract on the main thread.
 * ShowContract fills the bar and sets _isDeposit, which decides what the history button offers.
 * The pay button sets _refreshContract, which is passed as the refresh flag on the next fetch.
 */
using System;
using System.Globalization;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.Security;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class Patient : ContentPage
	{
		//---------------------------------------------------------------------------------------------------
		// Private fields
		
		private bool _refreshContract, _isContractAnimated, _isDeposit;
		/// <summary>
		/// Kept in a field so OnAppearing can clear its selection each time the page is shown.
		/// </summary>
		private MenuList _menuView;
		/// <summary>
		/// Starts hidden; ShowContract shows it only for a contract with a non-null Type and slides
		/// it in once.
		/// </summary>
		private ContentView _contractView;
		private ToolbarItem _logoutButton;
		/// <summary>
		/// Both labels are rewritten on every ShowContract call.
		/// </summary>
		private Label _contractLabel, _balanceLabel;
		/// <summary>
		/// Its visibility follows contract.IsReadyForPay on each contract update.
		/// </summary>
		private Button _payBn;

		//---------------------------------------------------------------------------------------------------
		// Constructors: public
		
		public Patient()
		{
			// --------------------------------------------
			// Setup page
			
			Title = App.User.IsDemoMode ? "Демонстрационный режим" : App.User.Card;

			// --------------------------------------------
			// Setup menu list
			
			_menuView = new MenuList(this);

			// GetPage stores a lambda rather than a page instance, so no section page is
			// constructed while this page is.
			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Направления и назначения",
				GetPage = () => new PatientPrescriptions()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Текущая запись к врачам",
				GetPage = () => new PatientEmployeeSchedules()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Текущая запись на исследования",
				GetPage = () => new PatientDiagnosticSchedules()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Консультации",
				GetPage = () => new PatientConsultations()
			});
			
			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Лабораторные анализы",
				GetPage = () => new PatientLabAnalysis()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Лучевая диагностика",
				GetPage = () => new PatientRayStudies()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Функциональная диагностика",
				GetPage = () => new PatientFuncStudies()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Эндоскопические исследования",
				GetPage = () => new PatientEndoscopyStudies()
			});

			_menuView.Items.Add(new MenuList.MenuItem
			{
				Text = "Гистологические исследования",
				GetPage = () => new PatientHistologyStudies()
			});

			// --------------------------------------------
			// Setup contract view, balance and payment button

			_contractLabel = new Label
			{
				Opacity = 0.7,
				TextColor = Styles.Colors.NavbarText,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center,
			};

			// Shown only for deposit contracts; ShowContract toggles IsVisible.
			_balanceLabel = new Label
			{
				TextColor = Styles.Colors.NavbarText,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.NoWrap,
				VerticalOptions = LayoutOptions.Center,
			};

			_payBn = new Button
			{
				Text = "Оплата",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Style = Styles.GetStyle(Styles.Name.ButtonWhite),
				Padding = new Thickness(10, 0),
				HeightRequest = 30
			};

			_payBn.Clicked += async (sender, e) =>
			{
				// Set before navigating so that when this page reappears after PatientPay,
				// OnAppearing passes true to GetContract and the bar shows the balance after
				// payment.
				_refreshContract = true;
				await Navigation.PushAsync(new PatientPay());
			};

			var historyBn = new Button
			{
				Text = "История",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Style = Styles.GetStyle(Styles.Name.ButtonWhite),
				Padding = new Thickness(10, 0),
				HeightRequest = 30
			};

			historyBn.Clicked += async (sender, e) =>
			{
				// A non-deposit contract goes straight to the online-payment history; a deposit
				// contract also has account operations, so the user picks one of the two.
				if (!_isDeposit)
				{
					await Navigation.PushAsync(new PatientAcquirings());
				}
				else
				{
					const string paymentsAction = "Операции по лицевому счёту";
					const string acquiringsAction = "Онлайн-платежи";

					// DisplayActionSheet returns the tapped button's text; cancelling or
					// dismissing matches neither constant, so nothing is opened.
					string action = await DisplayActionSheet("История операций", "Отмена", null, paymentsAction, acquiringsAction);
	
					if (action == paymentsAction)
					{
						await Navigation.PushAsync(new PatientPayments());
					}
					else if (action == acquiringsAction)
					{
						await Navigation.PushAsync(new PatientAcquirings());
					}
				}
			};

			// Hidden at first; ShowContract makes it visible only once a contract with a Type is
			// loaded.
			_contractView = new ContentView
			{
				Padding = new Thickness(Styles.Padding, Styles.Padding / 2),
				BackgroundColor = Styles.Colors.NavbarBackground,
				VerticalOptions = LayoutOptions.End,

				Content = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = Styles.Spacing / 4,
					Children =
					{
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.StartAndExpand,
							VerticalOptions = LayoutOptions.Center,
							
							Children =
							{
								_contractLabel,
								_balanceLabel
							}
						},		
						
						_payBn,
						historyBn
					}
				},

				IsVisible = false
			};

			// --------------------------------------------
			// Stack layout
			
			Content = new StackLayout
			{
				Spacing = 0,

				Children =
				{
					// Content view to wrap menu list
					new ContentView
					{
						// Only horizontal padding, and FillAndExpand lets the menu take all height
						// above the contract bar.
						Padding = new Thickness(Styles.Padding, 0),
						VerticalOptions = LayoutOptions.FillAndExpand,
						Content = _menuView,
					},

					// Contract view
					_contractView
				}
			};

			// --------------------------------------------
			// Setup toolbar buttons

			// Logout
			_logoutButton = new ToolbarItem
			{
				Text = "Выйти",
				Command = new Command(async () => 
				{
					// DisplayAlert returns true only when the accept button "Выйти" is tapped, so
					// "Остаться" leaves the session intact.
					if (await DisplayAlert("Выйти из личного кабинета?", "Нажав \"Выйти\", для следующего входа необходимо будет заново вводить номер карты и телефон. Вместо выхода Вы можете просто закрыть приложение.", "Выйти", "Остаться")) 
					{
						await AuthenticationService.LogoutAsync();

						// After logout the root page is cast to Home and its Patient menu item is
						// selected again; the cast throws if MainPage is not a Home.
						Device.BeginInvokeOnMainThread(async () => 
						{
							var home = (Home) Application.Current.MainPage;
							await home.SelectMenuItemAsync(home.GetMenuItem(Home.MenuItemType.Patient));
						});
					}
				}),

				IconImageSource = "Icon_Logout.png"
			};

			// --------------------------------------------
			// Add toolbar buttons
			
			ToolbarItems.Add(_logoutButton);
		}
		
		//---------------------------------------------------------------------------------------------------
		// Methods: protected
		
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// ContinueWith runs on a thread-pool thread, so the UI update is queued onto the main
			// thread before ShowContract touches any view.
			Bririvo.Data.Repository.Patient.GetContract(_refreshContract, null, null, null).ContinueWith(task => 
			{
				Device.BeginInvokeOnMainThread(() => ShowContract(task.Result.Data));
			});
			
			// Clearing the selection on each appearance lets the item chosen last time be tapped
			// again.
			_menuView.SelectedItem = null;
		}

		//---------------------------------------------------------------------------------------------------
		// Methods: private

		private void ShowContract(PatientContract contract)
		{
			// A null Type means there is no contract to show; the bar is hidden and _isDeposit
			// keeps its previous value.
			if (contract.Type == null)
			{
				_contractView.IsVisible = false;
				return;
			}
			
			// Exact string match; any other non-null type is treated as a personal account and the
			// balance is hidden.
			_isDeposit = contract.Type == "DEPOSIT";

			var ruCulture = CultureInfo.CreateSpecificCulture("ru-RU");
			_contractLabel.Text = _isDeposit ? "Баланс" : "Лицевой счёт";
			// Whole amounts lose their kopecks: 1500 formats with ru-RU currency as "1 500,00 ₽"
			// and becomes "1 500 ₽", while 1500.5 stays "1 500,50 ₽".
			_balanceLabel.Text = contract.Balance.ToString("C", ruCulture).Replace(",00", null);
			_balanceLabel.IsVisible = _isDeposit;
			_payBn.IsVisible = contract.IsReadyForPay;

			// The slide-in runs only on the first shown contract: the bar starts 60 units lower
			// and moves to 0 over 250 ms; later updates only change the labels.
			if (!_isContractAnimated)
			{
				_contractView.TranslationY = 60;
				// Not awaited, so the bar becomes visible below while the animation is still
				// running.
				_contractView.TranslateTo(0, 0, 250);
				_isContractAnimated = true;
			}

			_contractView.IsVisible = true;
		}
	}
}
