/*
 * Lists all employees, fetched in GetDataAsync through Repository.Employees.GetList.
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
	public class Employees : EmployeesBase
	{
		public Employees()
			: base(false, true, true)
		{
			Title = "Все врачи и специалисты";
		}

		/// <summary>
		/// Requests 160, 160 in the positions where the other employee list pages pass 100, 100.
		/// </summary>
		protected override async Task<DataContainer<List<Employee>>> GetDataAsync(bool refresh, DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Employees.GetList(160, 160, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
