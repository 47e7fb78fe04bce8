/*
 * Shows prices for one department section. The section id is stored at construction and used by
 * GetDataAsync to request that section's price list, passing through the refresh flag and cache
 * callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
    public class PricesByDepartmentSection : PricesBase
	{
		private int _sectionId;

		public PricesByDepartmentSection(int sectionId)
		{
			_sectionId = sectionId;
		}

		/// <summary>
		/// As for departments, only the cache-refreshed callback is forwarded, with no download
		/// hooks.
		/// </summary>
		protected override Task<Brimevex.Mobile.Data.DataContainer<List<Price>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed)
			=> Repository.Prices.GetListByDepartmentSection(_sectionId, refresh, onCacheRefreshed: onCacheRefreshed);
	}
}
