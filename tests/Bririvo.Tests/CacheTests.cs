/*
 * Checks how cached query results are served, expired, refreshed in the background and used as a
 * fallback. Each test points Repository at a throwaway HTTP listener on a free loopback port. The
 * constructor starts the listener and Dispose closes it. ServeAsync answers every request with the
 * current _body, or with status 500 when _fail is set, and counts requests in _hits, so a test can
 * change the answer between calls and then check whether the app went to the network.
 * AgeCacheAsync writes a cache row straight into App.Db, so a test can start from a stored copy of
 * any age.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brimevex.Json;
using Brimevex.Mobile.Adapters;
using Brimevex.Mobile.Data;
using Bririvo.Data;
using Bririvo.WebApi.Shared.Data.Model;
using Xunit;

namespace Bririvo.Tests
{
    /// <summary>
    /// The cache rules of DataProxy, through Repository, DbCacheProcessor and the app's SQLite Db,
    /// against a small HTTP server on 127.0.0.1 whose answer the test sets.
    /// </summary>
    public class CacheTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Read on every request, so a test that replaces it changes the next download without
        /// restarting the listener.
        /// </summary>
        private string _body = "[{\"Id\":1,\"Name\":\"Первое\"}]";
        private bool _fail;
        private int _hits;

        public CacheTests()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once so HttpListener
            // can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
            // A new base address per test, so keys (the query addresses) never meet another test's.
            Repository.ApiUrl = $"http://127.0.0.1:{port}";
            // The ??= sets the factory only once per process, so all tests share one temporary
            // files folder; the per-test port keeps their cache keys apart.
            Brimevex.Mobile.App.AdapterFactory ??= new AdapterFactory
            {
                FilesAdapter = new FilesAdapter(Directory.CreateTempSubdirectory("bririvo-cache").FullName)
            };
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener; returning ends the loop
                // quietly.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                // Interlocked because the count is raised on a pool thread while the test thread
                // reads it.
                Interlocked.Increment(ref _hits);
                var bytes = Encoding.UTF8.GetBytes(_body);
                context.Response.StatusCode = _fail ? 500 : 200;
                if (!_fail)
                    await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        /// <summary>
        /// These arguments must produce the same query as the key in AgeCacheAsync, or rows written
        /// there would never be found by this call.
        /// </summary>
        private static Task<DataContainer<List<Department>>> Departments(bool refresh) =>
            Repository.Departments.GetList(200, 200, true, refresh);

        /// <summary>Stores a copy of the departments list as if it had been downloaded that long ago.</summary>
        private static Task AgeCacheAsync(TimeSpan age, string body) =>
            App.Db.SaveCacheObjectAsync(new Db.CacheObject
            {
                Key = Repository.GetUri("/Departments/GetList?width=200&height=200&exactSize=True").AbsoluteUri,
                Data = Encoding.UTF8.GetBytes(body),
                CreationDate = DateTime.Now - age,
                Hash = "old"
            });

        /// <summary>
        /// Two calls inside the cache lifetime reach the server only once. The second result keeps
        /// the first Date and is marked as coming from the cache; refresh: true bypasses the copy.
        /// </summary>
        [Fact]
        public async Task FreshCopyIsServedWithoutDownloadUnlessRefreshIsAsked()
        {
            var first = await Departments(false);
            _body = "[{\"Id\":2,\"Name\":\"Второе\"}]";
            var cached = await Departments(false);
            Assert.Equal(1, _hits);
            Assert.Equal("Первое", cached.Data[0].Name);
            Assert.Equal(DataSource.Cache, cached.Source);
            Assert.Equal(first.Date, cached.Date);

            var refreshed = await Departments(true);
            Assert.Equal(2, _hits);
            Assert.Equal("Второе", refreshed.Data[0].Name);
        }

        [Fact]
        public async Task ExpiredCopyIsDroppedAndDownloadedAgain()
        {
            // A three-day-old row is ignored: the call downloads (one hit), and the result carries
            // a date of now.
            await AgeCacheAsync(TimeSpan.FromDays(3), "[{\"Id\":9,\"Name\":\"Старое\"}]");
            var result = await Departments(false);
            Assert.Equal(1, _hits);
            Assert.Equal("Первое", result.Data[0].Name);
            Assert.True(DateTime.Now - result.Date.Value < TimeSpan.FromMinutes(1));

            // An expired copy is not kept as a fallback when the server fails.
            await AgeCacheAsync(TimeSpan.FromDays(3), "[{\"Id\":9,\"Name\":\"Старое\"}]");
            _fail = true;
            Assert.Null(await Departments(false));
        }

        [Fact]
        public async Task FailedDownloadServesTheCachedCopyOrNothing()
        {
            // With nothing cached, a failed download yields null. With a one-hour-old copy, even
            // refresh: true falls back to that copy after the second request fails.
            _fail = true;
            Assert.Null(await Departments(false));

            await AgeCacheAsync(TimeSpan.FromHours(1), "[{\"Id\":9,\"Name\":\"Старое\"}]");
            var result = await Departments(true);
            Assert.Equal(2, _hits);
            Assert.Equal("Старое", result.Data[0].Name);
        }

        [Fact]
        public async Task ExpiredCopyWithRefreshOnlyIsServedAndRefreshReportsChange()
        {
            var appId = Guid.NewGuid();
            _body = "{\"AppName\":\"Первое\"}";
            await Repository.ThemeApp.GetAppSettings(appId, false);
            // Waiting just over a second lets the stored settings age; the next call must still
            // return them at once and refresh them in the background.
            await Task.Delay(1100);

            // Each refresh is recorded with its change flag, and the semaphore, starting at 0,
            // lets the test wait up to 5 s per callback. The first refresh downloads the same
            // body, so changed is false; the second gets a new name, so it is true.
            var refreshes = new List<(string Name, bool IsChanged)>();
            var done = new SemaphoreSlim(0);
            DataQuery<WebApi.Shared.Data.ThemeAppModel.Settings>.CacheRefreshedDelegate onRefreshed = (c, changed) =>
            {
                refreshes.Add((c.Data.AppName, changed));
                done.Release();
            };

            var served = await Repository.ThemeApp.GetAppSettings(appId, false, onCacheRefreshed: onRefreshed);
            Assert.Equal("Первое", served.Data.AppName);
            Assert.True(await done.WaitAsync(5000));

            _body = "{\"AppName\":\"Второе\"}";
            await Task.Delay(1100);
            await Repository.ThemeApp.GetAppSettings(appId, false, onCacheRefreshed: onRefreshed);
            Assert.True(await done.WaitAsync(5000));

            Assert.Equal(new[] { ("Первое", false), ("Второе", true) }, refreshes);
        }

        [Fact]
        public async Task JsonIsReadFromTheStartAsUtf8AndTrailingTextIsIgnored()
        {
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"Name\":\"Кардиология\"} trailing"));
            // Position 5 is in the middle of the object, yet the helper parses from byte 0; both
            // overloads stop after the first complete object.
            stream.Position = 5;
            Assert.Equal("Кардиология", (await JsonHelpers.JsonDeserializeAsync<Department>(stream)).Name);
            Assert.Equal("Кардиология", (await JsonHelpers.JsonDeserializeAsync<Department>(Encoding.UTF8.GetBytes("{\"Name\":\"Кардиология\"}{}"))).Name);
        }
    }
}
