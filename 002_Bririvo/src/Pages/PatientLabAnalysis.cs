/*
 * Lists the patient's lab analyses grouped by month and year, with a name search. The base list
 * page loads data through GetDataAsync, keeps items for which IsFilteredItem returns true, titles
 * groups with GetGroupTitle and renders rows with ListCell. SelectItem opens a
 * PatientLabAnalyseDetails page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Brimevex.Global;
using Brimevex.Mobile.Data;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientLabAnalysis: ListGroupedByTitleBase<PatientLabAnalyse>
	{
		public PatientLabAnalysis() : base(GroupStyle.Large, true)
		{
			Title = "Лабораторные анализы";
			// The search bar is shown here and read by IsFilteredItem. The placeholder tells the
			// user that they search by name.
			SearchBar.IsVisible = true;
			SearchBar.Placeholder = "Наименование";
		}

		/// <summary>
		/// Passes the refresh flag and cache callback to the repository, with DownloadStarted and
		/// DownloadEnded wrapped as async callbacks.
		/// </summary>
		protected override async System.Threading.Tasks.Task<DataContainer<List<PatientLabAnalyse>>> GetDataAsync(bool refresh, DataQuery<List<PatientLabAnalyse>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			return await Bririvo.Data.Repository.Patient.GetLabAnalysis(refresh, async () => DownloadStarted(), async () => DownloadEnded(), onCacheRefreshed);
		}

		protected override DataTemplate GetItemTemplate()
		{
			return new DataTemplate(typeof(ListCell));
		}

		protected override void SelectItem(PatientLabAnalyse item)
		{
			Navigation.PushAsync(new PatientLabAnalyseDetails(item));
		}

		/// <summary>
		/// An empty or null search shows every item. Otherwise the match is a case-insensitive
		/// substring test, done by lower-casing both sides; for example, "hb" matches "HbA1c".
		/// </summary>
		protected override bool IsFilteredItem(PatientLabAnalyse item)
		{
			return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
		}

		/// <summary>
		/// The title is the capitalized month and year in the current culture.
		/// </summary>
		protected override string GetGroupTitle(PatientLabAnalyse item)
		{
			return TextHelpers.Capitalize(item.Date.ToString("MMMM yyyy"));
		}

		class ListCell: ViewCell
		{
			private Label _nameLabel { get; set; }
			private Label _dateLabel { get; set; }

			public ListCell()
			{
				_nameLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) };
				_nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

				_dateLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicroGray) };
				_dateLabel.SetBinding(Label.TextProperty, new Binding("Date", BindingMode.Default, new DateConverter()));

				View = new StackLayout()
				{
					Padding = Styles.Padding,
					Children = { _nameLabel, _dateLabel },
				};
			}

			/// <summary>
			/// A null value passes through as null. Otherwise the value is cast to DateTime and
			/// formatted with the long date pattern "D".
			/// </summary>
			class DateConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					return value == null ? null : ((DateTime)value).ToString("D");
				}

				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}
		}
	}
}
