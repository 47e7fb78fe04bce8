// Stands in for the platform head (normally an Android project): the UI loop, the Xamarin.Forms
// platform services that Forms.Init would set, and the app's own platform services (IUser, IDevice).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bririvo.Host
{
    /// <summary>
    /// The UI queue. Whatever is posted runs on the thread that calls Pump; exceptions of posted
    /// callbacks (e.g. async void handlers) are recorded in Errors.
    /// </summary>
    public class UiContext : SynchronizationContext
    {
        private readonly object _lock = new object();
        private readonly Queue<(SendOrPostCallback Callback, object State, bool IsTick)> _queue = new Queue<(SendOrPostCallback, object, bool)>();

        public Thread Thread { get; set; }
        public List<Exception> Errors { get; } = new List<Exception>();

        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state, false);

        /// <summary>Animation ticks: they run like any callback but do not keep the queue busy.</summary>
        public void PostTick(Action action) => Enqueue(_ => action(), null, true);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } }, null);
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        private void Enqueue(SendOrPostCallback d, object state, bool isTick)
        {
            lock (_lock)
            {
                _queue.Enqueue((d, state, isTick));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Runs the queue until nothing but ticks was posted for idleMs and isBusy answers false,
        /// or until timeoutMs.
        /// </summary>
        public void Pump(int idleMs, int timeoutMs, Func<bool> isBusy)
        {
            Thread = Thread.CurrentThread;
            var clock = Stopwatch.StartNew();
            var lastWork = 0L;
            // An Android main looper runs for the life of the process, but this loop returns once
            // idleMs pass with no non-tick work while isBusy answers false, or at timeoutMs. Work
            // posted later waits for the next Pump. Example: with idleMs 300, a callback at 100 ms
            // and nothing busy afterwards ends the loop at about 400 ms.
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                (SendOrPostCallback Callback, object State, bool IsTick) item = default;
                var found = false;
                lock (_lock)
                {
                    if (_queue.Count == 0) Monitor.Wait(_lock, 20);
                    if (_queue.Count > 0)
                    {
                        item = _queue.Dequeue();
                        found = true;
                    }
                }
                if (found)
                {
                    try { item.Callback(item.State); }
                    catch (Exception ex) { Errors.Add(ex); }
                    if (!item.IsTick)
                    {
                        lastWork = clock.ElapsedMilliseconds;
                        continue;
                    }
                }
                if (isBusy())
                    lastWork = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - lastWork >= idleMs)
                    break;
            }
        }
    }

    /// <summary>
    /// Counts the HTTP requests of this process that are on their way (HttpClient reports them
    /// through its DiagnosticListener), so the loop waits for the answers of the server.
    /// </summary>
    public class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int _inFlight;
        private static IDisposable _subscription;

        public static bool IsBusy => Volatile.Read(ref _inFlight) > 0;

        public static void Start()
        {
            if (_subscription == null)
                _subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>
    /// Counts the tasks that the UI thread put on the thread pool and that have not finished (the
    /// cache's SQLite calls run there), so the loop waits for them as for the server's answers.
    /// </summary>
    public class PoolWatch : EventListener
    {
        private static readonly ConcurrentDictionary<int, bool> _running = new ConcurrentDictionary<int, bool>();
        private static PoolWatch _listener;

        public static Thread UiThread { get; set; }
        public static bool IsBusy => !_running.IsEmpty;

        public static void Start()
        {
            if (_listener == null)
                _listener = new PoolWatch();
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            // Keywords TaskTransfer | Tasks | TaskStops: TaskScheduled and TaskCompleted.
            if (source.Name == "System.Threading.Tasks.TplEventSource")
                EnableEvents(source, EventLevel.Informational, (EventKeywords)0x43);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName != "TaskScheduled" && e.EventName != "TaskCompleted") return;
            var id = (int)e.Payload[e.PayloadNames.IndexOf("TaskID")];
            if (e.EventName == "TaskCompleted") _running.TryRemove(id, out _);
            else if (Thread.CurrentThread == UiThread) _running[id] = true;
        }
    }

    /// <summary>What Forms.Init sets on a phone: the loop, timers, ticker, sizes and a file store.</summary>
    public class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly UiContext _context;
        private readonly string _storeFolder;
        private readonly HashSet<System.Threading.Timer> _timers = new HashSet<System.Threading.Timer>();

        public PlatformServices(UiContext context, string storeFolder)
        {
            _context = context;
            _storeFolder = storeFolder;
        }

        public List<string> OpenedUris { get; } = new List<string>();
        public HostTicker Ticker { get; private set; }

        public bool IsInvokeRequired => Thread.CurrentThread != _context.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is fixed to light, while Android's platform services follow the phone's night
        /// mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _context.Post(_ => action(), null);

        public Ticker CreateTicker() => Ticker = new HostTicker(_context);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        /// <summary>A rough text measure, enough for pages to get sizes.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? string.Empty;
            var width = double.IsInfinity(widthConstraint) ? 360 : widthConstraint;
            // Real renderers measure the native control. Here only Label and Button text counts,
            // at 8 units a character and 20 a line. Example: 90 characters at width 360 give
            // 720/360 = 2 lines, a 360x40 request. Three characters give 40x20, since the width is
            // at least 40.
            var lines = Math.Max(1, Math.Ceiling(text.Length * 8 / Math.Max(width, 1)));
            return new SizeRequest(new Size(Math.Min(width, Math.Max(40, text.Length * 8)), 20 * lines));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(_storeFolder);

        /// <summary>
        /// Android's OpenUri starts another app for the address. Here the address is only recorded,
        /// and Render prints each new one as an opened: line.
        /// </summary>
        public void OpenUriAction(Uri uri) => OpenedUris.Add(uri.ToString());

        public void QuitApplication() { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(_ => _context.Post(__ =>
            {
                var again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (_timers) { _timers.Remove(timer); timer.Dispose(); }
                }
            }, null), null, Timeout.Infinite, Timeout.Infinite);
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Stops the timers of an ended session.</summary>
        public void Stop()
        {
            lock (_timers)
            {
                foreach (var timer in _timers) timer.Dispose();
                _timers.Clear();
            }
            Ticker?.Stop();
        }
    }

    /// <summary>Drives animations: about 60 signals a second on the UI loop while enabled.</summary>
    public class HostTicker : Ticker
    {
        private readonly UiContext _context;
        private System.Threading.Timer _timer;
        private int _pending;

        public HostTicker(UiContext context)
        {
            _context = context;
        }

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            // Android's ticker is driven by an animator tied to screen frames. Here a 16 ms pool
            // timer posts ticks, and _pending keeps at most one of them waiting in the queue.
            _timer = new System.Threading.Timer(_ =>
            {
                // One signal waiting in the queue is enough.
                if (Interlocked.Exchange(ref _pending, 1) == 0)
                    _context.PostTick(() => { _pending = 0; SendSignals(); });
            }, null, 16, 16);
        }

        protected override void DisableTimer() => Stop();

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>IIsolatedStorageFile on a folder (UriImageSource keeps its cache there).</summary>
    public class FolderStore : IIsolatedStorageFile
    {
        private readonly string _root;

        public FolderStore(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        private string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    public class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed: a 1080x1920 screen at scale 3, so 1080/3 = 360 by 640. Android's
        /// DeviceInfo reports the real display instead.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The Android provider fills this dictionary with the Device.Styles keys such as
        /// TitleStyle. The empty dictionary here leaves those dynamic resources unset.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The concrete user of the platform head; it keeps the biometry choice across restarts, as a phone's settings do.</summary>
    public class User : Bririvo.Security.UserBase
    {
        public override bool IsBiometryAllowed
        {
            get => Xamarin.Essentials.SecureStorage.GetAsync(nameof(IsBiometryAllowed)).Result == bool.TrueString;
            set { if (value) Xamarin.Essentials.SecureStorage.SetAsync(nameof(IsBiometryAllowed), bool.TrueString); else Xamarin.Essentials.SecureStorage.Remove(nameof(IsBiometryAllowed)); }
        }
    }

    /// <summary>The phone: a 1080x1920 screen, no push service, no keyboard, no other apps.</summary>
    public class HostDevice : Bririvo.Security.IDevice
    {
        public Guid DeviceId { get; } = new Guid("6d1c0b5e-3a4f-4c1e-9a57-2f0e8b7d4c21");

        public List<string> LaunchedUris { get; } = new List<string>();

        public Task RegisterPushAsync() => Task.CompletedTask;

        public Task UnregisterPushAsync() => Task.CompletedTask;

        public void HideKeyboard() { }

        public void HideStatusBar() { }

        public void ShowStatusBar() { }

        public Task<bool> LaunchApp(string uri)
        {
            LaunchedUris.Add(uri);
            return Task.FromResult(false);
        }

        public int ScreenHeight => 1920;

        public int ScreenWidth => 1080;
    }
}
