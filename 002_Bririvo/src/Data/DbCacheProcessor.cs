/*
 * Connects the generic cache pipeline in DbCacheProcessorBase to the application's SQLite store in
 * App.Db. Reads, writes and deletes copy Key, Data, CreationDate and Hash between DbCacheObject
 * and Db.CacheObject.
 */
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Data.Model;
using System;
using System.Threading.Tasks;

namespace Bririvo.Data
{
	public class DbCacheProcessor<T> : DbCacheProcessorBase<T>
    {
		public DbCacheProcessor(DataQuery<T> query) : base(query)
		{
		}

		public override async Task<DbCacheObject> SelectFromCacheAsync(string key)
		{
			// A missing row yields null rather than an empty DbCacheObject.
			var cacheObject = await App.Db.GetCacheObjectAsync(key);
			if (cacheObject == null)
				return null;

			return new DbCacheObject(key)
			{
				Data = cacheObject.Data,
				CreationDate = cacheObject.CreationDate,
				Hash = cacheObject.Hash
			};
		}

		public override async Task InsertToCacheAsync(DbCacheObject obj)
		{
			// Because the store does insert-or-replace, writing a key that already exists replaces
			// its previous data, date and hash.
			await App.Db.SaveCacheObjectAsync(new Db.CacheObject
			{
				Key = obj.Key,
				Data = obj.Data,
				CreationDate = obj.CreationDate,
				Hash = obj.Hash
			});
		}

		public override async Task DeleteFromCacheAsync(string key)
		{
			// Deleting an absent key does nothing.
			await App.Db.DeleteCacheObjectAsync(key);
		}

		public override async Task<DbCacheObject> SelectFromBundleAsync(string key)
		{
			return null;
		}
	}
}
