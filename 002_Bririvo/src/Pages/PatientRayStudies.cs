/*
 * Lists ray studies grouped by month and filtered by a name search. Each row uses
 * PatientStudyViewCell, and a tap opens PatientRayStudyDetails. Data comes from the repository
 * with download start and end hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Global;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class PatientRayStudies : ListGroupedByTitleBase<PatientRayStudy>
    {
		public PatientRayStudies()
			: base(GroupStyle.Large, true)
		{
			Title = "Лучевая диагностика";

			SearchBar.IsVisible = true;
			SearchBar.Placeholder = "Наименование";
		}

		protected override async Task<Brimevex.Mobile.Data.DataContainer<List<PatientRayStudy>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<PatientRayStudy>>.CacheRefreshedDelegate onCacheRefreshed)
			=> await Repository.Patient.GetRayStudies(refresh, async () => DownloadStarted(), async () => DownloadEnded(), onCacheRefreshed);
		protected override DataTemplate GetItemTemplate() => new DataTemplate(typeof(PatientStudyViewCell));
		protected override void SelectItem(PatientRayStudy item) => Navigation.PushAsync(new PatientRayStudyDetails(item));
		protected override bool IsFilteredItem(PatientRayStudy item)
			=> string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
		/// <summary>
		/// "MMMM yyyy" gives the month name followed by the four-digit year. TextHelpers.Capitalize
		/// upper-cases the result's first letter, so all studies from one month share a group.
		/// </summary>
		protected override string GetGroupTitle(PatientRayStudy item) => TextHelpers.Capitalize(item.Date.ToString("MMMM yyyy"));
	}
}
