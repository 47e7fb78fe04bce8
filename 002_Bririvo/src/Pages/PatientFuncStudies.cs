/*
 * Shows the patient's functional diagnostic studies grouped by month and filtered by name through
 * the search bar. Rows reuse PatientStudyViewCell. Choosing a study opens PatientFuncStudyDetails
 * with that item.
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
    public class PatientFuncStudies
    : ListGroupedByTitleBase<PatientFuncStudy>
    {
        public PatientFuncStudies()
            : base(GroupStyle.Large, true)
        {
            Title = "Функциональная диагностика";
            SearchBar.IsVisible = true;
            SearchBar.Placeholder = "Наименование";
        }

        /// <summary>
        /// Loads the studies from the repository. The async lambdas report the start and end of a
        /// download and complete synchronously.
        /// </summary>
        protected override async Task<DataContainer<List<PatientFuncStudy>>> GetDataAsync(bool refresh, DataQuery<List<PatientFuncStudy>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Patient.GetFuncStudies(
                refresh,
                async () => DownloadStarted(),
                async () => DownloadEnded(),
                onCacheRefreshed);
        }

        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(typeof(PatientStudyViewCell));
        }

        protected override void SelectItem(PatientFuncStudy item)
        {
            Navigation.PushAsync(new PatientFuncStudyDetails(item));
        }

        /// <summary>
        /// Keeps every study while the search text is null or empty. Otherwise it compares
        /// lower-cased Name and text, so "экг" matches "ЭКГ покоя".
        /// </summary>
        protected override bool IsFilteredItem(PatientFuncStudy item)
        {
            return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(PatientFuncStudy item)
        {
            // The header is the month name and year of the study date, so studies from the same
            // month fall under one title.
            return TextHelpers.Capitalize(item.Date.ToString("MMMM yyyy"));
        }
    }
}
