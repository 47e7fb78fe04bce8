/*
 * Lists the diagnostic methods of one department section and is the page that the section details
 * menu opens. The section id is stored at construction and sent with every load.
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
	public class DiagnosticsByDepartmentSection : DiagnosticsBase
	{
        public DiagnosticsByDepartmentSection(int sectionId)
            : base(true)
		{
            _sectionId = sectionId;
            Title = "Методы диагностики";
		}

        #region Implementation

        private int _sectionId;

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // The image size and callbacks are the same as in the other diagnostic lists; only the
            // repository call and its id argument differ.
            return await Bririvo.Data.Repository.Diagnostics.GetListByDepartmentSection(
                sectionId: _sectionId,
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
