/*
 * Shows prices for one department. The id is stored at construction, and GetDataAsync asks the
 * repository for that department's price list, passing through the refresh flag and the
 * cache-refreshed callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
    public class PricesByDepartment : PricesBase
    {
		private int _departmentId;

        public PricesByDepartment(int departmentId)
        {
			_departmentId = departmentId;
        }

		/// <summary>
		/// Only the cache callback is passed, by name; no download start or end hooks are given.
		/// </summary>
		protected override Task<Brimevex.Mobile.Data.DataContainer<List<Price>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed)
			=> Repository.Prices.GetListByDepartment(_departmentId, refresh, onCacheRefreshed: onCacheRefreshed);
	}
}
