/*
 * Lists the diseases of one department. The constructor keeps the department id, and the base page
 * later calls GetDataAsync, which asks the repository for that department's list.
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
	public class DiseasesByDepartment : DiseasesBase
	{
		private int _departmentId;

		public DiseasesByDepartment(int departmentId)
			: base(true, true)
		{
			_departmentId = departmentId;
			Title = "Специализация отделения";
		}

		/// <summary>
		/// Passes the base page's download callbacks and cache-refresh delegate straight through to
		/// the repository.
		/// </summary>
		protected override async Task<DataContainer<List<Disease>>> GetDataAsync(bool refresh, DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Diseases.GetListByDepartment(_departmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
