/*
 * Lists all equipment through Repository.Equipments.GetList, with no filter id.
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
	public class Equipments : EquipmentsBase
	{
		/// <summary>
		/// This is the only equipment list here that passes true as the first base argument; the
		/// filtered equipment pages pass false.
		/// </summary>
		public Equipments()
			: base(true, true)
		{
			Title = "Оборудование и технологии";
		}

		protected override async Task<DataContainer<List<Equipment>>> GetDataAsync(bool refresh, DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Equipments.GetList(100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
