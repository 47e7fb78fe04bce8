/*
 * Lists the diseases a therapy is used for. The therapy id is stored in the constructor, and
 * GetDataAsync fetches the list through GetListByTherapy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Brimevex.Mobile.Data;

using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
	public class DiseasesByTherapy : DiseasesBase
	{
		private int _therapyId;

		public DiseasesByTherapy(int therapyId)
			: base(true, true)
		{
			_therapyId = therapyId;
			Title = "Используется при заболеваниях";
		}

		/// <summary>
		/// Download start and end are reported through the base page's DownloadStarted and
		/// DownloadEnded callbacks.
		/// </summary>
		protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Diseases.GetListByTherapy(_therapyId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
