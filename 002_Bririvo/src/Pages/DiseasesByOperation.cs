/*
 * Lists the diseases an operation is performed for. It shares its title with the diagnostic page
 * and differs only in calling GetListByOperation with the stored operation id.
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
	public class DiseasesByOperation : DiseasesBase
	{
		private int _operationId;

		public DiseasesByOperation(int operationId)
			: base(true, true)
		{
			_operationId = operationId;
			Title = "Выполняется при заболеваниях";
		}

		/// <summary>
		/// The refresh flag and the onCacheRefreshed delegate come from the base page and are
		/// forwarded unchanged.
		/// </summary>
		protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Diseases.GetListByOperation(_operationId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
