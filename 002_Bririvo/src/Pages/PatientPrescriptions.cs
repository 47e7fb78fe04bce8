/*
 * Lists the patient's prescriptions grouped by type name. Each row shows every title name on its
 * own line, the long date and a cito tag. GetDataAsync loads the data through the repository with
 * download start and end hooks. Tapping a row opens PatientPrescriptionDetails for that item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientPrescriptions : ListGroupedByTitleBase<PatientPrescription>
	{
		public PatientPrescriptions()
			: base(GroupStyle.Large, true)
		{
			Title = "Направления и назначения";
		}

		protected override async Task<Brimevex.Mobile.Data.DataContainer<List<PatientPrescription>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<PatientPrescription>>.CacheRefreshedDelegate onCacheRefreshed)
			=> await Repository.Patient.GetPrescriptions(refresh, async () => DownloadStarted(), async () => DownloadEnded(), onCacheRefreshed);
		protected override DataTemplate GetItemTemplate() => new DataTemplate(typeof(ListCell));
		/// <summary>
		/// The detail page is pushed without awaiting the navigation task.
		/// </summary>
		protected override void SelectItem(PatientPrescription item) => Navigation.PushAsync(new PatientPrescriptionDetails(item));
		protected override string GetGroupTitle(PatientPrescription item) => item.TypeName;

		private class ListCell : ViewCell
		{
			private Label _titleLabel { get; set; }
			private Label _dateLabel { get; set; }
			private Tag _citoTag;

			public ListCell()
			{
				_titleLabel = new Label { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) };
				// The Titles list is turned into one multi-line string by TitlesConverter.
				_titleLabel.SetBinding(Label.TextProperty, "Titles", converter: new TitlesConverter());

				_dateLabel = new Label { Style = Styles.GetStyle(Styles.Name.LabelMicroGray) };
				_dateLabel.SetBinding(Label.TextProperty, "Date", converter: new DateConverter());

				_citoTag = new Tag { Text = "cito!", HorizontalOptions = LayoutOptions.End, MinimumWidthRequest = 30 };
                // The tag is visible only when IsCito is true.
                _citoTag.SetBinding(IsVisibleProperty, "IsCito");

                View = new StackLayout
				{
					Padding = Styles.Padding,
					Spacing = Styles.Spacing,
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { _titleLabel, _dateLabel } },
						_citoTag
					}
				};
			}

			private class TitlesConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					// The value must be a List of PatientPrescriptionTitle or null. Null gives no
					// text and an empty list gives an empty string; titles "A" and "B" give
					// "A\nB".
					var titles = (List<PatientPrescriptionTitle>)value;
					if (titles == null)
						return null;

					return string.Join("\n", titles.Select(o => o.Name));
				}
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
			}
			private class DateConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					// A null value gives no text. Otherwise "D" uses the current thread culture's
					// long date pattern, not the culture argument.
					if (value == null)
						return null;

					return ((DateTime)value).ToString("D");
				}
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
			}
		}
	}
}
