/*
 * Lists the diseases of one department section. The constructor keeps the section id, and the base
 * page later calls GetDataAsync, which asks the repository for that section's list.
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
	public class DiseasesByDepartmentSection : DiseasesBase
	{
		private int _sectionId;

		public DiseasesByDepartmentSection(int sectionId)
			: base(true, true)
		{
			_sectionId = sectionId;
			Title = "Специализация подразделения";
		}

		/// <summary>
		/// Uses the same 100, 100, true arguments as the department disease page; only the
		/// repository method and the id differ.
		/// </summary>
		protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Diseases.GetListByDepartmentSection(_sectionId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
