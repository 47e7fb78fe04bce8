/*
 * Lists the diagnostic methods for one app, which is identified by a Guid rather than an integer
 * id. The Guid is kept in a field and passed to the repository on each load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DiagnosticsByThemeApp : DiagnosticsBase
	{
        public DiagnosticsByThemeApp(Guid appId)
            : base(true)
		{
            _appId = appId;
            Title = "Методы диагностики";
		}

        #region Implementation

        private Guid _appId;

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // The remaining arguments match the other diagnostic lists: 100 by 100 exact-size
            // images, the refresh flag, the cache callback and the page's download hooks.
            return await Bririvo.Data.Repository.Diagnostics.GetListByThemeApp(
                appId: _appId,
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
