/*
 * Lists the sections of one department. The department id given to the constructor is kept in a
 * field and passed to the repository on every load, together with the refresh flag and the cache
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DepartmentSections : DepartmentSectionsBase
	{
        public DepartmentSections(int departmentId)
            : base(true)
		{
            _departmentId = departmentId;
            Title = "Подразделения";
		}

        #region Implementation

        private int _departmentId;

        protected override async Task<DataContainer<List<DepartmentSection>>> GetDataAsync(bool refresh, DataQuery<List<DepartmentSection>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // The page's DownloadStarted and DownloadEnded are handed to the repository as its
            // start and end callbacks.
            return await Bririvo.Data.Repository.Departments.GetSections(
                departmentId: _departmentId,
                refreshData: refresh,
                onDownloadStarted: () => DownloadStarted(),
                onDownloadEnded: () => DownloadEnded(),
                onCacheRefreshed: onCacheRefreshed);
        }

        #endregion
    }
}
