/*
 * Lists the equipment used by one operation. It shares its title with the diagnostic and therapy
 * equipment pages, so only the id and the repository method set it apart.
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
	public class EquipmentsByOperation : EquipmentsBase
	{
		private int _operationId;

		public EquipmentsByOperation(int operationId)
			: base(false, true)
		{
			_operationId = operationId;
			Title = "Используемое оборудование и технологии";
		}

		/// <summary>
		/// The operation id is only assigned in the constructor, so every load and refresh uses the
		/// same one.
		/// </summary>
		protected override async Task<DataContainer<List<Equipment>>> GetDataAsync(bool refresh, DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Equipments.GetListByOperation(_operationId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
