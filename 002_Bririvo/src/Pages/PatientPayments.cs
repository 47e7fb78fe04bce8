/*
 * Shows the patient's account operations as a searchable list grouped by calendar day. Each row
 * shows a name, an optional description, a signed amount coloured by its sign, the account balance
 * and, for charges, a details line. The overrides give the base list class its data loader
 * (GetDataAsync), search filter (IsFilteredItem) and group key (GetGroupTitle). Rows are built
 * from ListCell, whose labels bind to payment properties through the nested converters. Selecting
 * a row does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class PatientPayments : ListGroupedByTitleBase<WebApi.Shared.Data.Model.PatientPayment>
    {
        public PatientPayments()
			: base(GroupStyle.Small, true)
		{
			Title = "История операций по счёту";

			SearchBar.IsVisible = true;
			SearchBar.Placeholder = "Наименование / пациент";

			// The header uses the same 6:4 star column split as the ListCell grid, so the "Сумма"
			// and "Баланс счёта" captions sit above the amount and balance column of every row.
			ListView.Header = new Grid
			{
				Padding = new Thickness(Styles.Padding, 0, Styles.Padding, Styles.Padding / 2),
				ColumnSpacing = Styles.Spacing,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
				},
				Children =
				{
					new Label { Text = "Наименование", LineBreakMode = LineBreakMode.WordWrap, VerticalOptions = LayoutOptions.Center },

					{ new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children =
						{
							new Label { Text = "Сумма", HorizontalTextAlignment = TextAlignment.End },
							new Label { Text = "Баланс счёта", Style = Styles.GetStyle(Styles.Name.LabelMicroGray), HorizontalTextAlignment = TextAlignment.End }
						}
					}, 1, 0}
				},
			};
        }

		/// <summary>
		/// The download start and end hooks are wrapped as async lambdas so the repository can
		/// report when a network fetch begins and finishes. The cache-refreshed callback is passed
		/// through unchanged.
		/// </summary>
		protected override async Task<Brimevex.Mobile.Data.DataContainer<List<WebApi.Shared.Data.Model.PatientPayment>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<WebApi.Shared.Data.Model.PatientPayment>>.CacheRefreshedDelegate onCacheRefreshed)
			=> await Repository.Patient.GetPayments(refresh, async () => DownloadStarted(), async () => DownloadEnded(), onCacheRefreshed);
		protected override DataTemplate GetItemTemplate() => new DataTemplate(typeof(ListCell));
		/// <summary>
		/// Payments have no detail page, so a tap is ignored.
		/// </summary>
		protected override void SelectItem(WebApi.Shared.Data.Model.PatientPayment item) { }
		protected override bool IsFilteredItem(WebApi.Shared.Data.Model.PatientPayment item)
		{
			// An item is dropped only when search text is present and neither its Name nor its
			// Patient contains that text, compared in lower case. A null Patient counts as empty
			// and never matches. For example, the search "ива" keeps an item whose Patient is
			// "Иванов" even when its Name does not match.
			if (!string.IsNullOrEmpty(SearchBar.Text) &&
				(!item.Name.ToLower().Contains(SearchBar.Text.ToLower()) &&
				 !(item.Patient ?? string.Empty).ToLower().Contains(SearchBar.Text.ToLower())
			))
				return false;

			return true;
		}
		/// <summary>
		/// Uses the current culture's long date string, so operations on the same day share one
		/// group whatever their time.
		/// </summary>
		protected override string GetGroupTitle(WebApi.Shared.Data.Model.PatientPayment item) => item.Date.ToLongDateString();

		private class ListCell : ViewCell
		{
			public ListCell()
			{
				var nameLabel = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand };
				nameLabel.SetBinding(Label.TextProperty, "Name");

				var descriptionLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicroGray), HorizontalOptions = LayoutOptions.FillAndExpand };
				descriptionLabel.SetBinding(Label.TextProperty, "Description");
				// Hides the description only when it is null; an empty string still leaves the
				// label visible.
				descriptionLabel.SetBinding(IsVisibleProperty, "Description", converter: new DescriptionVisibleConverter());

				var amountLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelLarge), HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
				amountLabel.SetBinding(Label.TextProperty, "Amount", converter: new CurrencyConverter());
				// Negative amounts are red; zero and positive amounts are green.
				amountLabel.SetBinding(Label.TextColorProperty, "Amount", converter: new AmountColorConverter());

				var balanceLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicroGray), HorizontalTextAlignment = TextAlignment.Center };
				balanceLabel.SetBinding(Label.TextProperty, "Balance", converter: new CurrencyConverter());

				var detailsLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicroGray) };
				// The "." path passes the whole payment to DetailsConverter rather than a single
				// property.
				detailsLabel.SetBinding(Label.TextProperty, ".", converter: new DetailsConverter());

				View = new StackLayout
				{
					Padding = Styles.Padding,
					Children =
					{
						new Grid
						{
							ColumnSpacing = Styles.Spacing,
							VerticalOptions = LayoutOptions.Start,
							ColumnDefinitions =
							{
								new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
								new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
							},
							Children =
							{
								{ new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { nameLabel, descriptionLabel } }, 0, 0 },
								{ new StackLayout { Spacing = 0, Children = { amountLabel, balanceLabel } }, 1, 0 },
							},
						},
						detailsLabel,
					},
				};
			}

			class CurrencyConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
					=> ((decimal)value).ToString("C", CultureInfo.CreateSpecificCulture("ru-RU")).Replace(",00", null);
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
			}
			class AmountColorConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
					=> (decimal)value < 0 ? Styles.Colors.MutedRed : Styles.Colors.MutedGreen;
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
			}
			class DetailsConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					var payment = (WebApi.Shared.Data.Model.PatientPayment)value;
					// Returns null for positive amounts, so the details line is filled only for
					// zero or negative amounts. Placeholder {3} takes Quantity and {4} the
					// formatted Price, and a null Price leaves that slot empty.
					if (payment == null || payment.Amount > 0)
						return null;

					return string.Format("Пациент {0}; Врач {1}\nКод услуги {2}; Цена {3} x {4}",
								payment.Patient, payment.Doctor, payment.ServiceCode, payment.Quantity, payment.Price?.ToString("C", CultureInfo.CreateSpecificCulture("ru-RU")).Replace(",00", null));
				}
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
			}
			class DescriptionVisibleConverter : IValueConverter
			{
				/// <summary>
				/// Returns true for any non-null value.
				/// </summary>
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
			}
		}
    }
}
