/*
 * Lists the equipment used by one therapy, fetched with GetListByTherapy and the therapy id stored
 * at construction.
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
	public class EquipmentsByTherapy : EquipmentsBase
	{
		private int _therapyId;

		public EquipmentsByTherapy(int therapyId)
			: base(false, true)
		{
			_therapyId = therapyId;
			Title = "Используемое оборудование и технологии";
		}

		/// <summary>
		/// Uses the same 100, 100, true arguments and callbacks as the other filtered equipment
		/// pages.
		/// </summary>
		protected override async Task<DataContainer<List<Equipment>>> GetDataAsync(bool refresh, DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Equipments.GetListByTherapy(_therapyId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
