/*
 * Lists the diagnostic methods linked to one disease and is opened from the disease details menu.
 * The disease id is kept in a field and passed on each load, together with the 100 by 100 image
 * size.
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
	public class DiagnosticsByDisease : DiagnosticsBase
	{
        public DiagnosticsByDisease(int diseaseId)
            : base(true)
		{
            _diseaseId = diseaseId;
            Title = "Методы диагностики";
		}

        #region Implementation

        private int _diseaseId;

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // DownloadStarted and DownloadEnded are passed as the repository's start and end
            // callbacks, and onCacheRefreshed is passed through unchanged.
            return await Bririvo.Data.Repository.Diagnostics.GetListByDisease(
                diseaseId: _diseaseId,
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
