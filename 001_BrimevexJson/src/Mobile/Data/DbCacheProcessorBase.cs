using System.Threading.Tasks;
using Brimevex.Mobile.Data.Model;

namespace Brimevex.Mobile.Data
{
    /// <summary>
    /// Local store of downloaded data for one query. A null row means "not cached".
    /// </summary>
    public abstract class DbCacheProcessorBase<T>
    {
        protected DbCacheProcessorBase(DataQuery<T> query)
        {
            Query = query;
        }

        public DataQuery<T> Query { get; }

        public abstract Task<DbCacheObject> SelectFromCacheAsync(string key);
        public abstract Task InsertToCacheAsync(DbCacheObject obj);
        public abstract Task DeleteFromCacheAsync(string key);
        public abstract Task<DbCacheObject> SelectFromBundleAsync(string key);
    }
}
