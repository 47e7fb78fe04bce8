/*
 * Lists the equipment used by one diagnostic. It is looked up with the diagnostic id kept from the
 * constructor each time GetDataAsync runs.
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
	public class EquipmentsByDiagnostic : EquipmentsBase
	{
		private int _diagnosticId;

		public EquipmentsByDiagnostic(int diagnosticId)
			: base(false, true)
		{
			_diagnosticId = diagnosticId;
			Title = "Используемое оборудование и технологии";
		}

		/// <summary>
		/// Forwards refresh and onCacheRefreshed unchanged, together with the page's download
		/// callbacks.
		/// </summary>
		protected override async Task<DataContainer<List<Equipment>>> GetDataAsync(bool refresh, DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Equipments.GetListByDiagnostic(_diagnosticId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
