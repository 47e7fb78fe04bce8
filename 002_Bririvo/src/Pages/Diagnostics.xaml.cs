/*
 * Lists all diagnostic methods. Each load asks the repository for the list with 100 by 100
 * exact-size images, passing the refresh flag, the cache callback and the page's download start
 * and end hooks.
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
	public class Diagnostics : DiagnosticsBase
	{
		public Diagnostics()
            : base(true)
		{
            Title = "Методы диагностики";
		}

        #region Implementation

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Diagnostics.GetList(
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
