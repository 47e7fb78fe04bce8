using System;
using System.Collections.Generic;

namespace Brimevex.Mobile.Data
{
    /// <summary>
    /// What to do with a cached copy older than CacheExpires.
    /// </summary>
    public enum CacheExpirationAction
    {
        /// <summary>
        /// Drop the copy and wait for a download.
        /// </summary>
        ClearDataObject,
        /// <summary>
        /// Serve the copy and refresh it in the background; the result goes to OnCacheRefreshed.
        /// </summary>
        StartRefreshOnly
    }

    /// <summary>
    /// One cached request for DataProxy. The cache key is Uri.
    /// </summary>
    public class DataQuery<T>
    {
        /// <summary>
        /// Called after a background refresh; isChanged is true when the downloaded data differs
        /// from the cached copy that was served.
        /// </summary>
        public delegate void CacheRefreshedDelegate(DataContainer<T> data, bool isChanged);

        public Uri Uri { get; set; }
        public bool IsShowMessages { get; set; }
        public bool IsRefreshData { get; set; }
        public TimeSpan? CacheExpires { get; set; }
        public CacheExpirationAction CacheExpirationAction { get; set; }
        public Action OnDownloadStarted { get; set; }
        public Action OnDownloadEnded { get; set; }
        public CacheRefreshedDelegate OnCacheRefreshed { get; set; }
        public DbCacheProcessorBase<T> CacheProcessor { get; set; }
        public Dictionary<string, string> HttpHeaderParams { get; } = new Dictionary<string, string>();
    }
}
