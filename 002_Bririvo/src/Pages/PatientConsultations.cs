/*
 * Shows the patient's outpatient consultations as a searchable list grouped by month. GetDataAsync
 * fetches them through the patient repository, and ListCell renders the specialization and long
 * date of each one. IsFilteredItem matches the search bar text against the specialization, and
 * GetGroupTitle turns each date into a month-and-year header. Tapping an item opens
 * PatientConsultationDetails for that consultation.
 */
using Brimevex.Global;
using Brimevex.Mobile.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class PatientConsultations
        : ListGroupedByTitleBase<PatientConsultation>
    {
        /// <summary>
        /// Row built in code. Its two labels bind to the Specialization and Date properties of
        /// whatever item is the cell's binding context.
        /// </summary>
        class ListCell
            : ViewCell
        {
            Label _specializationLabel { get; set; }
            Label _dateLabel { get; set; }

            public ListCell()
            {
                _specializationLabel = new Label { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) }; _specializationLabel.SetBinding(Label.TextProperty, new Binding("Specialization"));
                _dateLabel = new Label { Style = Styles.GetStyle(Styles.Name.LabelMicroGray) }; _dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: new DateConverter()));

                View = new StackLayout
                {
                    Padding = Styles.Padding,
                    Children = 
                    {
                        _specializationLabel,
                        _dateLabel
                    }
                };
            }

            class DateConverter
                : IValueConverter
            {
                /// <summary>
                /// A null date shows no text. Any other value must be a DateTime and is formatted
                /// with the current culture's long date pattern "D".
                /// </summary>
                public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                {
                    if (value == null)
                        return null;

                    return ((DateTime)value).ToString("D");
                }

                /// <summary>
                /// Label text bindings only flow from the item to the view, so this reverse
                /// conversion is not reached.
                /// </summary>
                public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                {
                    throw new NotImplementedException();
                }
            }
        }

        public PatientConsultations()
            : base(GroupStyle.Large, true)
        {
            Title = "Амбулаторные консультации";
            SearchBar.IsVisible = true;
            SearchBar.Placeholder = "Специальность";
        }

        /// <summary>
        /// Passes the refresh flag and cache callback on to the repository. The two async lambdas
        /// await nothing, so they call DownloadStarted or DownloadEnded and complete at once.
        /// </summary>
        protected override async Task<DataContainer<List<PatientConsultation>>> GetDataAsync(bool refresh, DataQuery<List<PatientConsultation>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Patient.GetConsultations(
                refresh,
                async () => DownloadStarted(),
                async () => DownloadEnded(),
                onCacheRefreshed);
        }

        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(typeof(ListCell));
        }

        protected override void SelectItem(PatientConsultation item)
        {
            Navigation.PushAsync(new PatientConsultationDetails(item));
        }

        protected override bool IsFilteredItem(PatientConsultation item)
        {
            // Null or empty search text keeps every item. Otherwise both sides are lower-cased for
            // a case-insensitive substring test, so "кард" keeps "Кардиология".
            return string.IsNullOrEmpty(SearchBar.Text) || item.Specialization.ToLower().Contains(SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(PatientConsultation item)
        {
            // Consultations from the same month and year produce the same header string.
            return TextHelpers.Capitalize(item.Date.ToString("MMMM yyyy"));
        }
    }
}
