// Stands in for the platform head (normally an Android project) and its renderers: it starts the app
// the way the head would, raises the page events a renderer raises, answers alerts, and lets a user
// (or a test) read the shown page as text and act on it with plain commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brimevex.Mobile.Adapters;
using Bririvo.Security;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bririvo.Host
{
    public partial class HostSession
    {
        private const int IdleMs = 300;
        private const int TimeoutMs = 15000;
        private static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);

        private static HostSession _current;
        private static bool _unobservedHooked;

        private readonly string _apiUrl;
        private readonly Guid? _appId;
        private readonly string _dataDir;
        private readonly UiContext _context = new UiContext();
        private readonly HashSet<Page> _hooked = new HashSet<Page>();
        private readonly List<object> _alerts = new List<object>();
        private readonly List<string> _notes = new List<string>();
        private PlatformServices _platform;
        private HostDevice _device;
        private Adapters.MessagesAdapter _messages;

        public HostSession(string apiUrl, Guid? appId = null, string dataDir = null)
        {
            _apiUrl = apiUrl;
            _appId = appId;
            _dataDir = dataDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Bririvo.Host");
        }

        public Application App { get; private set; }

        /// <summary>The page the user sees: the open menu, else the top page of the Detail (or of MainPage).</summary>
        public Page ShownPage => App?.MainPage is FlyoutPage flyout && flyout.IsPresented ? flyout.Flyout : TopPage;

        /// <summary>The top page of the Detail (or of MainPage), open menu or not.</summary>
        private Page TopPage
        {
            get
            {
                var page = App?.MainPage;
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                while (page is NavigationPage navigation && navigation.CurrentPage != null)
                    page = navigation.CurrentPage;
                return page;
            }
        }

        /// <summary>Sets up the platform, starts the app, runs its UI queue until idle and returns the screen.</summary>
        public string Start()
        {
            return Run(() =>
            {
                SetUpPlatform();
                App = new Bririvo.App(_appId);
                App.PropertyChanging += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage) && App.MainPage != null) Hide(App.MainPage);
                };
                App.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage)) Show(App.MainPage);
                };
                Show(App.MainPage);
                App.SendStart();
            });
        }

        /// <summary>Runs one command, runs the UI queue until idle and returns the screen.</summary>
        public string Execute(string command)
        {
            return Run(() => Command(command?.Trim() ?? string.Empty));
        }

        private string Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            _context.Thread = PoolWatch.UiThread = Thread.CurrentThread;
            try
            {
                try { action(); }
                catch (Exception ex) { _context.Errors.Add(ex); }
                _context.Pump(IdleMs, TimeoutMs, () => HttpWatch.IsBusy || PoolWatch.IsBusy || IsLoading());
                return Render();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        #region Platform

        /// <summary>Steps 1-3 of the start. Xamarin.Forms and the app keep these in statics, so each session sets them anew.</summary>
        private void SetUpPlatform()
        {
            if (_current != null) _current.End();
            _current = this;
            Directory.CreateDirectory(_dataDir);

            _platform = new PlatformServices(_context, Path.Combine(_dataDir, "store"));
            Device.PlatformServices = _platform;
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            // The phone's language: the app formats dates and numbers with the current culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru-RU");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
            Ticker.SetDefault(null);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<IUser>(new User());
            DependencyService.RegisterSingleton<IDevice>(_device = new HostDevice());

            // A page may ask from any thread; the dialogs are kept on the UI thread.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => AddAlert(args));
            // The Android platform shows a native dialog for each alert or action sheet signal.
            // Here the arguments are only queued in _alerts, and the page code awaiting them stays
            // suspended until an answer or back command calls SetResult.
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => AddAlert(args));

            _messages = new Adapters.MessagesAdapter();
            Brimevex.Mobile.App.AdapterFactory = new AdapterFactory
            {
                FilesAdapter = new FilesAdapter(_dataDir),
                MessagesAdapter = _messages,
            };

            if (!string.IsNullOrEmpty(_apiUrl))
                Data.Repository.ApiUrl = _apiUrl;

            // A new session starts like a new process: no cache connection, nobody logged in.
            typeof(Bririvo.App).GetField("_db", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
            typeof(AuthenticationService).GetField("_isLoggedIn", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, false);
            AuthenticationService.OnLoggedIn = null;
            AuthenticationService.OnLoggedOut = null;
            Bririvo.App.FingerprintCancellation = new CancellationTokenSource();
            typeof(Pages.ConsultationForm).GetProperty("Result", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);

            HttpWatch.Start();
            PoolWatch.Start();
            if (!_unobservedHooked)
            {
                _unobservedHooked = true;
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    var session = _current;
                    session?._context.Post(_ => session._context.Errors.Add(e.Exception.GetBaseException()), null);
                };
            }
        }

        private void AddAlert(object alert)
        {
            if (Thread.CurrentThread == _context.Thread) _alerts.Add(alert);
            else _context.Post(_ => _alerts.Add(alert), null);
        }

        private void End()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            _platform?.Stop();
        }

        #endregion

        #region Page events (what a renderer raises)

        private bool IsShown(Page page)
        {
            var main = App?.MainPage;
            return page == main || (main is FlyoutPage flyout && (page == flyout.Detail || page == flyout.Flyout));
        }

        private void Show(Page page)
        {
            if (page == null) return;
            Hook(page);
            // Android renderers set IsPlatformEnabled element by element as they create native
            // views. Here the whole tree under the page is switched on at once, before Appearing
            // is sent.
            EnablePlatform(page);
            var top = page;
            while (top is NavigationPage navigation && navigation.CurrentPage != null)
                top = navigation.CurrentPage;
            if (!(top is FlyoutPage))
            {
                // Each page is laid out to the fixed 360x640 bounds, matching HostDeviceInfo's
                // scaled size, rather than to the measured window a real head uses. A FlyoutPage
                // is skipped, and its Flyout and Detail get laid out by the recursive Show calls.
                try { top.Layout(ScreenBounds); }
                catch (Exception ex) { _context.Errors.Add(ex); }
            }
            page.SendAppearing();
            if (page is FlyoutPage flyout)
            {
                Show(flyout.Flyout);
                Show(flyout.Detail);
            }
            SetMessagesContainers();
        }

        private void Hide(Page page)
        {
            page.SendDisappearing();
            if (page is FlyoutPage flyout)
            {
                flyout.Flyout?.SendDisappearing();
                flyout.Detail?.SendDisappearing();
            }
        }

        private void Hook(Page page)
        {
            if (!_hooked.Add(page)) return;
            if (page is FlyoutPage flyout)
            {
                flyout.PropertyChanging += (sender, e) =>
                {
                    if (e.PropertyName == nameof(FlyoutPage.Detail) && flyout.Detail != null && IsShown(flyout)) Hide(flyout.Detail);
                };
                flyout.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(FlyoutPage.Detail) && IsShown(flyout)) Show(flyout.Detail);
                };
            }
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    if (!IsShown(navigation)) return;
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                navigation.Popped += (sender, e) =>
                {
                    if (!IsShown(navigation)) return;
                    e.Page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    if (!IsShown(navigation)) return;
                    foreach (var popped in (e as PoppedToRootEventArgs)?.PoppedPages ?? Enumerable.Empty<Page>())
                        popped.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
            }
        }

        /// <summary>Views count as shown on a platform only when IsPlatformEnabled (queued alerts wait for it).</summary>
        private static void EnablePlatform(Element root)
        {
            foreach (var element in new[] { root }.Concat(root.Descendants()))
            {
                if (element is VisualElement view && !view.IsPlatformEnabled)
                    view.IsPlatformEnabled = true;
            }
        }

        /// <summary>A page still loading shows a running spinner or a refreshing list.</summary>
        private bool IsLoading()
        {
            var page = ShownPage;
            return page != null && page.Descendants().Any(o =>
                ((o is ActivityIndicator indicator && indicator.IsRunning) || (o is ListView list && list.IsRefreshing)) && IsVisible(o));
        }

        private static bool IsVisible(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement view && !view.IsVisible) return false;
            return true;
        }

        private void SetMessagesContainers()
        {
            var page = TopPage;
            _messages.SetLoadingContainer(page);
            _messages.SetSuccessContainer(page);
            _messages.SetErrorContainer(page);
        }

        #endregion
    }
}
