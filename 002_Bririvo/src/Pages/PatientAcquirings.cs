/*
 * Lists the patient's online payments on top of ListBase, which is given the data fetch, the row
 * template and the tap handler. GetDataAsync asks the repository for the data and passes on the
 * DownloadStarted/DownloadEnded callbacks and the cache-refresh delegate. Each row is a ListCell
 * that binds to PatientAcquiring properties by name. One-way converters turn those properties into
 * a date, a currency string, a state color and visibility flags. Tapping a row that has a receipt
 * URL opens the receipt in a WebView page; other rows do nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;

namespace Bririvo.Pages
{
	public class PatientAcquirings : ListBase<PatientAcquiring>
	{
		//---------------------------------------------------------------------------------------------------
		// Private classes
		
		private class ListCell : ViewCell
		{
			//---------------------------------------------------------------------------------------------------
			// Private classes
			
			private class DateConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					// The cast requires Date to hold a DateTime; ToShortDateString uses the
					// current thread culture, not the culture argument.
					return ((DateTime)value).ToShortDateString();
				}

				/// <summary>
				/// These converters are only used for one-way label and visibility bindings, so the
				/// reverse direction is not called.
				/// </summary>
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}

			private class CurrencyConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					// Whole amounts drop the kopecks: 250 becomes "250 ₽", while 99.9 stays "99,90
					// ₽".
					return ((decimal)value).ToString("C", CultureInfo.CreateSpecificCulture("ru-RU")).Replace(",00", null);
				}

				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}

			private class StateColorConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					var state = (PatientAcquiring.PatientAcquiringState) value;
					// Rejected gives muted red, Processing gives gray, and every other state, Ok
					// included, gives muted green.
					return state == PatientAcquiring.PatientAcquiringState.Rejected ? Styles.Colors.MutedRed : state == PatientAcquiring.PatientAcquiringState.Processing ? Color.Gray : Styles.Colors.MutedGreen;
				}

				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}

			private class StateVisibleConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					// The state text is shown for every state except Ok, so successful payments
					// show only the amount.
					return (PatientAcquiring.PatientAcquiringState) value != PatientAcquiring.PatientAcquiringState.Ok;
				}

				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}

			private class ReceiptVisibleConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					// The icon appears whenever ReceiptUrl is non-null, the same test SelectItem
					// uses before opening a receipt.
					return value != null;
				}

				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}
			
			//---------------------------------------------------------------------------------------------------
			// Constructors: public

			public ListCell()
			{
				var dateLabel = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				
				// Binding paths are strings that must match PatientAcquiring property names; a
				// mismatched path leaves the label empty without an exception.
				dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: new DateConverter()));

				var amountLabel = new Label
				{
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					
					FontAttributes = FontAttributes.Bold
				};
				
				amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", converter: new CurrencyConverter()));
				// The same State drives the color of both the amount and the state text, so the
				// two always match.
				amountLabel.SetBinding(Label.TextColorProperty, new Binding("State", converter: new StateColorConverter()));

				var stateLabel = new Label
				{
					Style = Styles.GetStyle(Styles.Name.LabelMicro),
					HorizontalTextAlignment = TextAlignment.End,
					VerticalOptions = LayoutOptions.Center
				};
				
				stateLabel.SetBinding(Label.TextProperty, new Binding("StateText"));
				stateLabel.SetBinding(Label.TextColorProperty, new Binding("State", converter: new StateColorConverter()));
				stateLabel.SetBinding(IsVisibleProperty, new Binding("State", converter: new StateVisibleConverter()));

				var iconImg = new Image
				{
					Source = "Icon_Qr.png",
					HeightRequest = 24,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};

				iconImg.SetBinding(IsVisibleProperty, new Binding("ReceiptUrl", converter: new ReceiptVisibleConverter()));

				// The star widths 40:50:10 split the row width left after column spacing: date
				// 40%, amount and state 50%, receipt icon 10%.
				View = new Grid
				{
					Padding = Styles.Padding,
					ColumnSpacing = Styles.Spacing,
					VerticalOptions = LayoutOptions.Start,
					
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) }
					},

					Children =
					{
						{ dateLabel, 0, 0 },
						
						{
							new StackLayout
							{
								// Zero spacing keeps the state text right under the amount.
								Spacing = 0,

								Children =
								{
									amountLabel,
									stateLabel
								}
							},
							1, 0
						},
						
						{ iconImg, 2, 0 }
					}
				};
			}
		}
		
		//---------------------------------------------------------------------------------------------------
		// Constructors: public
		
		public PatientAcquirings() : base(true)
		{
			// --------------------------------------------
			// Setup page

			Title = "История онлайн-платежей";

			// --------------------------------------------
			// Setup search box
			
			SearchBar.IsVisible = false;
		}
		
		//---------------------------------------------------------------------------------------------------
		// Methods: protected
		
		protected override async Task<DataContainer<List<PatientAcquiring>>> GetDataAsync(bool refresh, DataQuery<List<PatientAcquiring>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// The async lambdas do not await, so they return completed tasks around the
			// synchronous DownloadStarted/DownloadEnded calls.
			return await Bririvo.Data.Repository.Patient.GetAcquirings(refresh, async () => DownloadStarted(), async () => DownloadEnded(), onCacheRefreshed);
		}

		protected override DataTemplate GetItemTemplate()
		{
			// The list builds one ListCell per row from the type; each cell's BindingContext is
			// its PatientAcquiring item, which the string bindings read.
			return new DataTemplate(typeof (ListCell));
		}

		protected override void SelectItem(PatientAcquiring item)
		{
			// Rows without a receipt ignore the tap, matching the hidden QR icon.
			if (item.ReceiptUrl == null)
			{
				return;
			}
			
			var webView = new WebView
			{
				Source = new UrlWebViewSource
				{
					Url = item.ReceiptUrl
				}
			};
			
			// Not awaited, so SelectItem returns while the receipt page is still being pushed.
			Navigation.PushAsync(new ContentPage
			{
				Title = "Электронный чек",
				Content = webView
			});
		}
	}
}
