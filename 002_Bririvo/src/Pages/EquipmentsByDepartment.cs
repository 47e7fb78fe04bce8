/*
 * Lists the equipment of one department. The constructor keeps the department id, and GetDataAsync
 * passes it to GetListByDepartment when the base page asks for data.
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
	public class EquipmentsByDepartment : EquipmentsBase
	{
		private int _departmentId;

		/// <summary>
		/// Passes false first to the base, unlike the unfiltered equipment list.
		/// </summary>
		public EquipmentsByDepartment(int departmentId)
			: base(false, true)
		{
			_departmentId = departmentId;
			Title = "Оборудование и технологии в отделении";
		}

		protected override async Task<DataContainer<List<Equipment>>> GetDataAsync(bool refresh, DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Equipments.GetListByDepartment(_departmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
