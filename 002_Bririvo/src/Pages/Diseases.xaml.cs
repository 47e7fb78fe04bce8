/*
 * Lists all diseases. Each load fetches the list from the repository with 100 by 100 exact-size
 * images, forwarding the refresh flag, the cache callback and the page's download start and end
 * hooks.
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
	public class Diseases : DiseasesBase
	{
        public Diseases()
            : base(true, true)
		{
            Title = "Что мы лечим";
		}

        #region Implementation

        protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // Unlike the filtered lists, this page stores no id, and this repository call takes no
            // id argument.
            return await Bririvo.Data.Repository.Diseases.GetList(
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
