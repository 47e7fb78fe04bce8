/*
 * Serves typed data for a DataQuery by trying the query's CacheProcessor first, then the bundle,
 * and then the server. A copy counts as fresh while its CreationDate plus CacheExpires is in the
 * future. A stale copy is either served at once while a background download refreshes it, or
 * deleted before a download that the caller waits for. Each download is parsed, then stored with a
 * SHA-256 hash of its raw bytes. A background refresh compares that hash with the served copy's
 * hash to decide whether OnCacheRefreshed reports a change.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Brimevex.Json;
using Brimevex.Mobile.Data.Model;
using Brimevex.Mobile.Net;

namespace Brimevex.Mobile.Data
{
    /// <summary>
    /// Serves a query from the best source: a fresh cached copy, else the server, else the old copy.
    /// </summary>
    public static class DataProxy
    {
        public static async Task<DataContainer<T>> GetDataObjectFromBestSourceAsync<T>(DataQuery<T> query)
        {
            var key = query.Uri.AbsoluteUri;
            var source = DataSource.Cache;
            var cached = await query.CacheProcessor.SelectFromCacheAsync(key);
            if (cached == null)
            {
                // The bundle is read only when the cache has no row, and the source is then
                // reported as Bundle.
                cached = await query.CacheProcessor.SelectFromBundleAsync(key);
                source = DataSource.Bundle;
            }

            // With IsRefreshData set, a found copy is skipped here but kept, so it is still
            // returned if the download fails.
            if (cached != null && !query.IsRefreshData)
            {
                // A null CacheExpires never expires. For example, a copy created at 10:00 with one
                // hour of expiry is fresh at 10:30, because 11:00 is later than 10:30.
                if (query.CacheExpires == null || cached.CreationDate + query.CacheExpires.Value > DateTime.Now)
                    return await ToContainerAsync<T>(cached, source);

                if (query.CacheExpirationAction == CacheExpirationAction.StartRefreshOnly)
                {
                    // Not awaited: the stale copy is served now and the refresh reports later.
                    var _ = RefreshAsync(query, key, cached.Hash);
                    return await ToContainerAsync<T>(cached, source);
                }

                // Clearing cached means that with ClearDataObject, a failed download returns null
                // instead of the expired copy.
                await query.CacheProcessor.DeleteFromCacheAsync(key);
                cached = null;
            }

            var downloaded = (await DownloadAsync(query, key)).Container;
            if (downloaded != null)
                return downloaded;

            return cached == null ? null : await ToContainerAsync<T>(cached, source);
        }

        private static async Task RefreshAsync<T>(DataQuery<T> query, string key, string oldHash)
        {
            var downloaded = await DownloadAsync(query, key);
            // Hashes cover the raw response bytes, so any byte difference counts as changed, even
            // when the parsed data is equal.
            if (downloaded.Container != null)
                query.OnCacheRefreshed?.Invoke(downloaded.Container, downloaded.Hash != oldHash);
        }

        /// <summary>
        /// Downloads, parses and stores the data with its hash; a null container on failure, after a
        /// message when IsShowMessages.
        /// </summary>
        private static async Task<(DataContainer<T> Container, string Hash)> DownloadAsync<T>(DataQuery<T> query, string key)
        {
            query.OnDownloadStarted?.Invoke();
            try
            {
                var bytes = await Http.SendAsync(System.Net.Http.HttpMethod.Get, query.Uri, null, query.HttpHeaderParams);
                // Parsed before storing, so a body that is not the expected JSON is never cached.
                var data = await JsonHelpers.JsonDeserializeAsync<T>(bytes);

                var obj = new DbCacheObject(key) { Data = bytes, CreationDate = DateTime.Now, Hash = GetHash(bytes) };
                await query.CacheProcessor.InsertToCacheAsync(obj);
                return (new DataContainer<T>(data, DataSource.Server, obj.CreationDate), obj.Hash);
            }
            catch (Exception ex)
            {
                if (query.IsShowMessages)
                    Http.ShowError(ex);
                return (null, null);
            }
            finally
            {
                // Runs on success and on failure, so every OnDownloadStarted call is paired with
                // an OnDownloadEnded call.
                query.OnDownloadEnded?.Invoke();
            }
        }

        private static async Task<DataContainer<T>> ToContainerAsync<T>(DbCacheObject obj, DataSource source)
        {
            return new DataContainer<T>(await JsonHelpers.JsonDeserializeAsync<T>(obj.Data), source, obj.CreationDate);
        }

        private static string GetHash(byte[] data)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(data));
        }
    }
}
