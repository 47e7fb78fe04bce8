/*
 * Lists the employees of one department. The id stored in the constructor is passed to
 * GetListByDepartment each time the base page calls GetDataAsync.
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
	public class EmployeesByDepartment : EmployeesBase
	{
		private int _departmentId;

		/// <summary>
		/// Uses the same base arguments as the full employee list: false, true, true.
		/// </summary>
		public EmployeesByDepartment(int departmentId)
			: base(false, true, true)
		{
			_departmentId = departmentId;
			Title = "Врачи и специалисты отделения";
		}

		protected override async Task<DataContainer<List<Employee>>> GetDataAsync(bool refresh, DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Employees.GetListByDepartment(_departmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
