/*
 * Lists the patient's histology studies grouped under month-and-year titles. The base list page
 * calls GetDataAsync to load the studies through the patient repository, renders each one with
 * ListCell, and groups them with GetGroupTitle. SelectItem opens a PatientHistologyStudyDetails
 * page for the chosen study. ListCell binds each row to the study's ObjectName, EndDate and Date,
 * using two one-way converters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Brimevex.Global;
using Brimevex.Mobile.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientHistologyStudies: ListGroupedByTitleBase<PatientHistologyStudy>
	{
		public PatientHistologyStudies() : base(GroupStyle.Large, true)
		{
			Title = "Гистологические исследования";
		}

		/// <summary>
		/// Forwards the refresh flag and cache callback to the repository. It wraps DownloadStarted
		/// and DownloadEnded in async lambdas so the repository can signal when a download begins
		/// and ends.
		/// </summary>
		protected override async System.Threading.Tasks.Task<DataContainer<List<PatientHistologyStudy>>> GetDataAsync(bool refresh, DataQuery<List<PatientHistologyStudy>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			return await Bririvo.Data.Repository.Patient.GetHistologyStudies(refresh, async () => DownloadStarted(), async () => DownloadEnded(), onCacheRefreshed);
		}

		protected override DataTemplate GetItemTemplate()
		{
			return new DataTemplate(typeof(ListCell));
		}

		/// <summary>
		/// The push is not awaited, so this method returns as soon as navigation starts.
		/// </summary>
		protected override void SelectItem(PatientHistologyStudy item)
		{
			Navigation.PushAsync(new PatientHistologyStudyDetails(item));
		}

		/// <summary>
		/// The title is the month name and year in the current culture, passed through
		/// TextHelpers.Capitalize. Studies dated in the same month and year produce the same title
		/// string.
		/// </summary>
		protected override string GetGroupTitle(PatientHistologyStudy item)
		{
			return TextHelpers.Capitalize(item.Date.ToString("MMMM yyyy"));
		}

		/// <summary>
		/// Row template created through the DataTemplate. Its labels get their text from bindings
		/// on the row's study rather than from assigned values.
		/// </summary>
		class ListCell: ViewCell
		{
			private Label _objectLabel { get; set; }
			private Label _statusLabel { get; set; }
			private Label _dateLabel { get; set; }

			public ListCell()
			{
				_objectLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) };
				_objectLabel.SetBinding(Label.TextProperty, new Binding("ObjectName"));

				_statusLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicro) };
				// The status line is driven by EndDate only through StatusConverter, so the line
				// is blank for a finished study.
				_statusLabel.SetBinding(Label.TextProperty, new Binding("EndDate", BindingMode.Default, new StatusConverter()));

				_dateLabel = new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicroGray) };
				_dateLabel.SetBinding(Label.TextProperty, new Binding("Date", BindingMode.Default, new DateConverter()));

				View = new StackLayout()
				{
					Padding = Styles.Padding,
					Children = { _objectLabel, _statusLabel, _dateLabel },
				};
			}

			/// <summary>
			/// Returns null for any non-null value, so the label is empty. A null EndDate yields
			/// the "in progress" message.
			/// </summary>
			class StatusConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
				{
					if (value != null)
						return null;
					else
						return "Исследование запущено в работу и выполняется в настоящее время.";
				}

				/// <summary>
				/// These bindings use BindingMode.Default, which for Label.Text is one-way, so
				/// ConvertBack is not called.
				/// </summary>
				public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
				{
					throw new NotImplementedException();
				}
			}

			class DateConverter : IValueConverter
			{
				/// <summary>
				/// A null value passes through as null. Any other value must be a DateTime, which
				/// is formatted with the long date pattern "D" in the current culture.
				/// </summary>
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
