/*
 * Lists the diagnostic methods of one department. The id from the constructor is stored and sent
 * with each load, and images are requested at 100 by 100 with exactSize set.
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
	public class DiagnosticsByDepartment : DiagnosticsBase
	{
        public DiagnosticsByDepartment(int departmentId)
            : base(true)
		{
            _departmentId = departmentId;
            Title = "Методы диагностики в отделении";
		}

        #region Implementation

        private int _departmentId;

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // Every reload, including a forced refresh, reuses the same _departmentId, so one page
            // instance stays on one department.
            return await Bririvo.Data.Repository.Diagnostics.GetListByDepartment(
                departmentId: _departmentId,
                width: 100,
                height: 100,
                exactSize: true,
                refreshData: refresh,
                onDownloadStarted: () => DownloadStarted(),
                onDownloadEnded: () => DownloadEnded(),
                onCacheRefreshed: onCacheRefreshed);
        }

        #endregion
    }
}
