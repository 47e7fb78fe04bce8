/*
 * Lists the diseases a diagnostic is performed for, as the title says. The diagnostic id stored at
 * construction is used when the base page calls GetDataAsync.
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
	public class DiseasesByDiagnostic : DiseasesBase
	{
		private int _diagnosticId;

		public DiseasesByDiagnostic(int diagnosticId)
			: base(true, true)
		{
			_diagnosticId = diagnosticId;
			Title = "Выполняется при заболеваниях";
		}

		/// <summary>
		/// The id is only assigned in the constructor, so a refresh asks again for the same
		/// diagnostic's list.
		/// </summary>
		protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Diseases.GetListByDiagnostic(_diagnosticId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
