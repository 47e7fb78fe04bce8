/*
 * Shows the patient's endoscopic studies as a list grouped by month, searchable by study name.
 * Rows use the shared PatientStudyViewCell. Selecting one opens PatientEndoscopyStudyDetails with
 * the full item, so the details page needs no further fetch.
 */
using Brimevex.Global;
using Brimevex.Mobile.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class PatientEndoscopyStudies
        : ListGroupedByTitleBase<PatientEndoscopyStudy>
    {
        public PatientEndoscopyStudies()
            : base(GroupStyle.Large, true)
        {
            Title = "Эндоскопическая диагностика";
            SearchBar.IsVisible = true;
            SearchBar.Placeholder = "Наименование";
        }

        /// <summary>
        /// The two async lambdas only call DownloadStarted and DownloadEnded. Refresh and the cache
        /// callback pass through unchanged.
        /// </summary>
        protected override async Task<DataContainer<List<PatientEndoscopyStudy>>> GetDataAsync(bool refresh, DataQuery<List<PatientEndoscopyStudy>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Patient.GetEndoscopyStudies(
                refresh,
                async () => DownloadStarted(),
                async () => DownloadEnded(),
                onCacheRefreshed);
        }

        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(typeof(PatientStudyViewCell));
        }

        protected override void SelectItem(PatientEndoscopyStudy item)
        {
            Navigation.PushAsync(new PatientEndoscopyStudyDetails(item));
        }

        protected override bool IsFilteredItem(PatientEndoscopyStudy item)
        {
            // Null or empty search keeps all studies. Otherwise a lower-cased substring match on
            // Name decides.
            return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(PatientEndoscopyStudy item)
        {
            // Studies dated in the same month and year share one header.
            return TextHelpers.Capitalize(item.Date.ToString("MMMM yyyy"));
        }
    }
}
