/*
 * Lists the diseases for a theme app, keyed by a Guid rather than an int. The list is fetched in
 * GetDataAsync through the repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Brimevex.Global;
using Brimevex.Mobile.Data;

using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
	public class DiseasesByThemeApp : DiseasesBase
	{
		private Guid _appId;

		/// <summary>
		/// The caller's showImages is forwarded as the second base argument, where the other
		/// disease pages pass true.
		/// </summary>
		public DiseasesByThemeApp(Guid appId, bool showImages)
			: base(true, showImages)
		{
			_appId = appId;
			Title = "Что мы лечим";
		}

		protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Diseases.GetListByThemeApp(_appId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
