/*
 * Lists department sections without filtering by department. The footer holds a consultation
 * button whose state is updated each time the page appears. Picking a section pushes that
 * section's employee list, with flag values that differ from those the section details menu uses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DepartmentSectionsPoly : DepartmentSectionsBase
	{
        public DepartmentSectionsPoly()
            : base(true)
		{
            Title = "Запись на приём к врачу";
            // The button is kept in a field as well as placed in the footer, so the Appearing
            // handler below can call UpdateAsync on it.
            Footer.Content = _consultationButton = new ConsultationButton(false);
            Appearing += async (sender, e) => await _consultationButton.UpdateAsync();
		}

        #region Implementation

        private ConsultationButton _consultationButton;

        protected override async Task<DataContainer<List<DepartmentSection>>> GetDataAsync(bool refresh, DataQuery<List<DepartmentSection>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Departments.GetSectionsPoly(
                refreshData: refresh,
                onDownloadStarted: () => DownloadStarted(),
                onDownloadEnded: () => DownloadEnded(),
                onCacheRefreshed: onCacheRefreshed);
        }

        protected override void SelectItem(DepartmentSection item)
        {
            Navigation.PushAsync(new EmployeesByDepartmentSection(item.Id, true, true, false));
        }

        #endregion
    }
}
