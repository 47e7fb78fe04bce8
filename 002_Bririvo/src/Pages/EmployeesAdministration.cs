/*
 * Lists the administration's employees through GetListAdministration. No id is needed, so the page
 * keeps no state of its own.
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
	public class EmployeesAdministration : EmployeesBase
	{
		/// <summary>
		/// All three base arguments are false, where the full employee list passes false, true,
		/// true.
		/// </summary>
		public EmployeesAdministration()
			: base(false, false, false)
		{
			Title = "Администрация";
		}

		protected override async Task<DataContainer<List<Employee>>> GetDataAsync(bool refresh, DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Employees.GetListAdministration(100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
