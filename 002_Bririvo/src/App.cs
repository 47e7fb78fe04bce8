/*
 * Starts the application and builds its main menu in one of two modes, chosen by the Guid passed
 * to the constructor. With no Guid, AppInit() builds a fixed menu from built-in groups. With one,
 * AppInit(Guid) first downloads that app's settings and builds the menu from its name, department
 * sections, departments and feature flags. TryInitAsync runs on start and on resume. It guards the
 * build with the _isInitialized flag, shows a loading page while the build runs and shows an error
 * page if it throws. Both builders share helper methods that return ready menu groups whose items
 * create their pages only when GetPage is invoked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Essentials;

using Bririvo.Controls;
using Bririvo.Security;
using Bririvo.Data;
using System.Threading;
using System.Collections.Generic;

using MenuItem = Bririvo.Pages.Home.MenuItem;
using MenuItemGroup = Bririvo.Pages.Home.MenuItemGroup;
using MenuItemType = Bririvo.Pages.Home.MenuItemType;

namespace Bririvo
{
    /// <summary>
    /// Application root that owns MainPage and switches it from a loading page to either the Home
    /// menu or an error page. It also exposes the shared database and platform services through
    /// static members.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Static so that the static IsThemeApp can read it; a non-null value puts the whole
        /// process in theme-app mode.
        /// </summary>
        private static Guid? _appId;
        private bool _isInitialized = false;
        /// <summary>
        /// Backing field for the lazily created Db property; stays null until the property is first
        /// read.
        /// </summary>
        private static Db _db;

        /// <summary>
        /// Only stores the mode and shows a loading indicator; the real menu is built later from
        /// OnStart.
        /// </summary>
        public App(Guid? appId)
        {
            _appId = appId;
            MainPage = new ContentPage { Content = new LoadingIndicator() };
        }

        protected override void OnStart()
        {
            // The returned task is not awaited; TryInitAsync catches its own exceptions and turns
            // them into the error page.
            TryInitAsync();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // OnResume can call this while an earlier call is still waiting on the server.
            // _isInitialized is set before the first await, so only one call runs AppInit.
            TryInitAsync();
        }

        /// <summary>
        /// True whenever the constructor received a Guid, including Guid.Empty, because only null
        /// is tested.
        /// </summary>
        public static bool IsThemeApp => _appId != null;
        /// <summary>
        /// Created on first access and reused afterwards, so every reader shares one Db over the
        /// same cache file.
        /// </summary>
        public static Db Db
        {
            get
            {
                if (_db == null)
                {
                    // The file lives under the path that the adapter factory's files adapter
                    // returns for cache files; the Absolute form is handed to Db.
                    _db = new Db(Brimevex.Mobile.App.AdapterFactory.FilesAdapter.GetCacheFilePath("Bririvo.db3").Absolute);
                }
                return _db;
            }
        }
        public static IUser User => DependencyService.Get<IUser>();
        public static IDevice Device => DependencyService.Get<IDevice>();
        /// <summary>
        /// Returns null on every platform other than iOS, so callers must check for null before
        /// using Apple Pay.
        /// </summary>
        public static IApplePay ApplePay => Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS ? null : DependencyService.Get<IApplePay>();

        /// <summary>
        /// A single static token source shared by every piece of code that reads this field.
        /// </summary>
        public static CancellationTokenSource FingerprintCancellation = new CancellationTokenSource();
        
        private async Task TryInitAsync()
        {
            if (!_isInitialized)
            {
                // Reading the property forces the database instance to be created before the flag
                // is set and before any menu is built.
                var db = Db;
                _isInitialized = true;
                try
                {
                    // Each attempt, including a reload from the logo taps, shows the loading
                    // indicator again while settings are fetched.
                    MainPage = new ContentPage { Content = new LoadingIndicator() };
                    if (_appId != null)
                    {
                        await AppInit(_appId.Value);
                    }
                    else
                    {
                        // Runs synchronously, so any exception it throws still lands in the catch
                        // below.
                        AppInit();
                    }
                }
                catch (Exception)
                {
                    // The flag is cleared after a failure, so the next OnResume tries again from the
                    // start, replacing the error page with a loading indicator.
                    _isInitialized = false;
                    // The error page is assigned through BeginInvokeOnMainThread, so it is set on
                    // the UI thread whichever thread the failed await resumed on.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = new ContentPage
                        {
                            Content = new ContentView
                            {
                                Padding = 40,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Content = new Label
                                {
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text = "Не удалось загрузить данные. Попробуйте перезапустить приложение.",
                                }
                            }
                        };
                    });
                }
            }
        }

        /// <summary>
        /// Builds the menu without any server call, in the order online services, medical centre,
        /// then useful information. The information group has all four items and both image flags
        /// enabled and gets a null appId, so its items open the general pages.
        /// </summary>
        private void AppInit()
        {
            Styles.Init();

            var groups = new List<MenuItemGroup>
            {
                GetOnlineServicesMenuItemGroup("Онлайн сервисы"),

                GetAboutMenuItemGroup(),

                GetInfoMenuItemGroup("Полезная информация", null, true, true, true, true, true, true)
            };

            // On Android the header gets 40 units of top padding; on other platforms the implicit
            // conversion of 0 gives a zero Thickness.
            var menuHeader = new ContentView
            {
                BackgroundColor = Styles.Colors.MenuHeaderBackground,
                Padding = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? new Thickness(0, 40, 0, 0) : 0,
                Content = new SvgCachedImage
                {
                    Source = SvgImageSource.FromResource("Bririvo.Resources.MenuHeader.svg", null, 0, 0, true, null),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = 1000
                }
            };

            // The Home page receives the groups, the header view, and MenuItemType.Patient as
            // selectItemType.
            MainPage = new Pages.Home(groups, menuHeader, selectItemType: MenuItemType.Patient);
        }

        private async Task AppInit(Guid appId)
        {
            // Any exception from this call, or the throw below, propagates to TryInitAsync and
            // produces the error page.
            var settings = await Repository.ThemeApp.GetAppSettings(appId, false);
            // Settings without data or without an app name are treated as a failed load, since the
            // first group's title needs AppName.
            if (settings.Data == null || settings.Data.AppName == null)
            {
                throw new Exception();
            }
            // Styles must be initialized from the settings first, because the header below reads
            // Styles.Colors.MenuHeaderBackground.
            Styles.Init(settings.Data);

            var groups = new List<MenuItemGroup>
            {
                new MenuItemGroup(settings.Data.AppName)
                {
                    new MenuItem(MenuItemType.AboutThemeApp)
                    {
                        Text = settings.Data.AboutTitle,
                        GetPage = () => new Pages.AboutThemeApp(settings.Data)
                    },
                }
            };

            // Group names are gathered from sections first, then departments, with a null name
            // mapped to an empty string. For example, sections in groups "A" and null plus
            // departments in "B" and "A" give "A", "", "B", "A", and Distinct leaves three groups.
            var groupNames = new List<string>();
            if (settings.Data.DepartmentSections != null && settings.Data.DepartmentSections.Any())
            {
                groupNames.AddRange(settings.Data.DepartmentSections.Select(o => o.GroupName ?? string.Empty));
            }
            if (settings.Data.Departments != null && settings.Data.Departments.Any())
            {
                groupNames.AddRange(settings.Data.Departments.Select(o => o.GroupName ?? string.Empty));
            }
            groupNames = groupNames.Distinct().ToList();
            // Each group lists its matching sections before its matching departments; items
            // without a group name all fall into the group titled with an empty string.
            foreach (var groupName in groupNames)
            {
                var menuItemGroup = new MenuItemGroup(groupName);
                if (settings.Data.DepartmentSections != null && settings.Data.DepartmentSections.Any())
                {
                    // The foreach variable is fresh on each iteration, so every GetPage lambda
                    // opens the page for its own section's Id.
                    foreach (var section in settings.Data.DepartmentSections.Where(o => (o.GroupName ?? string.Empty) == groupName))
                    {
                        menuItemGroup.Add(new MenuItem(MenuItemType.Departments)
                        {
                            Text = section.Name,
                            GetPage = () => new Pages.EmployeesByDepartmentSection(section.Id, false, false, true)
                        });
                    }
                }
                if (settings.Data.Departments != null && settings.Data.Departments.Any())
                {
                    foreach (var department in settings.Data.Departments.Where(o => (o.GroupName ?? string.Empty) == groupName))
                    {
                        menuItemGroup.Add(new MenuItem(MenuItemType.Departments)
                        {
                            Text = department.Name,
                            GetPage = () => new Pages.DepartmentDetails(department.Id)
                        });
                    }
                }
                groups.Add(menuItemGroup);
            }

            // The group is added only if at least one of the four content flags is set; the two
            // picture flags alone never add it. The title gets "диагностики и лечения" when
            // ShowDiagnostics is set and only "лечения" otherwise.
            if (settings.Data.ShowDiseases || settings.Data.ShowOperations || settings.Data.ShowTherapies || settings.Data.ShowDiagnostics)
            {
                groups.Add(
                    GetInfoMenuItemGroup(
                        $"Методы {(settings.Data.ShowDiagnostics ? "диагностики и лечения" : "лечения")}",
                        appId,
                        settings.Data.ShowDiseases,
                        settings.Data.ShowOperations,
                        settings.Data.ShowTherapies,
                        settings.Data.ShowDiagnostics,
                        settings.Data.ShowDiseasePics,
                        settings.Data.ShowOperationPics));
            }

            // In theme mode the group order is app name, department groups, optional treatment
            // methods, online services and then the medical centre group.
            groups.Add(GetOnlineServicesMenuItemGroup("Онлайн сервисы медицинского центра"));

            groups.Add(GetAboutMenuItemGroup());

            var menuHeader = new ContentView
            {
                BackgroundColor = Styles.Colors.MenuHeaderBackground,
                Padding = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? new Thickness(0, 40, 0, 0) : 0
            };

            // The counter and the recognizer belong to this build, so a reload creates a new
            // header with its own counter starting at zero.
            var logoTapCount = 0;
            var logoTap = new TapGestureRecognizer();
            // Tapping the header logo seven or more times reloads the settings and rebuilds the
            // whole menu. The counter is never reset, so every tap after the seventh triggers
            // another full reload. The reload goes through TryInitAsync, so a failure shows the
            // error page.
            async void logoTapped(object sender, EventArgs e)
            {
                logoTapCount++;
                if (logoTapCount >= 7)
                {
                    _isInitialized = false;
                    await TryInitAsync();
                }
            }
            logoTap.Tapped += logoTapped;
            menuHeader.GestureRecognizers.Add(logoTap);

            // Without an image URL the header stays an empty coloured view that still reacts to
            // the taps.
            if (settings.Data.MenuHeaderImageUrl != null)
            {
                // Only an exact lowercase ".svg" extension selects the SVG loader; any other
                // extension goes to the bitmap CachedImage. A URL that Uri cannot parse throws
                // here and ends in the error page.
                if (System.IO.Path.GetExtension(settings.Data.MenuHeaderImageUrl) == ".svg")
                {
                    menuHeader.Content = new SvgCachedImage
                    {
                        Source = SvgImageSource.FromUri(new Uri(settings.Data.MenuHeaderImageUrl)),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        WidthRequest = 1000
                    };
                }
                else
                {
                    menuHeader.Content = new FFImageLoading.Forms.CachedImage
                    {
                        Source = ImageSource.FromUri(new Uri(settings.Data.MenuHeaderImageUrl)),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        WidthRequest = 1000
                    };
                }
            }

            // Same Home constructor as the fixed menu, but the selectItemType passed is the
            // AboutThemeApp item of the first group.
            MainPage = new Pages.Home(groups, menuHeader, selectItemType: MenuItemType.AboutThemeApp);
        }

        /// <summary>
        /// Both modes use the same three items and differ only in the group title.
        /// </summary>
        private MenuItemGroup GetOnlineServicesMenuItemGroup(string groupTitle)
        {
            return new MenuItemGroup(groupTitle)
            {
                new MenuItem(MenuItemType.Patient)
                {
                    // Login state is read each time GetPage runs, not when the menu is built, so
                    // the item opens Patient or PatientLogin according to the current session.
                    Text = "Личный кабинет пациента",
                    GetPage = () => Bririvo.Security.AuthenticationService.IsLoggedIn ? (Page)new Pages.Patient() : (Page)new Pages.PatientLogin()
                },
                new MenuItem(MenuItemType.DepartmentSectionsPoly)
                {
                    Text = "Запись к врачу",
                    GetPage = () => new Bririvo.Pages.DepartmentSectionsPoly()
                },
                new MenuItem(MenuItemType.DiagnosticsConsult)
                {
                    Text = "Запись на диагностику",
                    GetPage = () => new Bririvo.Pages.DiagnosticsConsult()
                },
            };
        }

        /// <summary>
        /// A null appId makes every item open the general page. A non-null one opens the ByThemeApp
        /// page for that app. The image flags reach only the disease and operation pages, and only
        /// in theme mode.
        /// </summary>
        private MenuItemGroup GetInfoMenuItemGroup(string groupTitle, Guid? appId, bool showDiseases, bool showOperations, bool showTherapies, bool showDiagnostics, bool showDiseaseImages, bool showOperationImages)
        {
            var infoMenuItemGroup = new MenuItemGroup(groupTitle);
            if (showDiseases)
            {
                infoMenuItemGroup.Add(new MenuItem(MenuItemType.Diseases)
                {
                    Text = "Что мы лечим",
                    GetPage = () => appId != null
                        ? (Page)new Bririvo.Pages.DiseasesByThemeApp(appId.Value, showDiseaseImages)
                        : (Page)new Bririvo.Pages.Diseases()
                });
            }
            if (showOperations)
            {
                infoMenuItemGroup.Add(new MenuItem(MenuItemType.Operations)
                {
                    Text = "Операции",
                    GetPage = () => appId != null
                        ? (Page)new Bririvo.Pages.OperationsByThemeApp(appId.Value, showOperationImages)
                        : (Page)new Bririvo.Pages.Operations()
                });
            }
            if (showTherapies)
            {
                infoMenuItemGroup.Add(new MenuItem(MenuItemType.Therapies)
                {
                    Text = "Методы лечения",
                    GetPage = () => appId != null
                        ? (Page)new Bririvo.Pages.TherapiesByThemeApp(appId.Value)
                        : (Page)new Bririvo.Pages.Therapies()
                });
            }
            if (showDiagnostics)
            {
                infoMenuItemGroup.Add(new MenuItem(MenuItemType.Diagnostics)
                {
                    Text = "Методы диагностики",
                    GetPage = () => appId != null
                        ? (Page)new Bririvo.Pages.DiagnosticsByThemeApp(appId.Value)
                        : (Page)new Bririvo.Pages.Diagnostics()
                });
            }
            return infoMenuItemGroup;
        }

        /// <summary>
        /// A fixed group of eight items that both modes append unchanged.
        /// </summary>
        private MenuItemGroup GetAboutMenuItemGroup()
        {
            return new MenuItemGroup("Медицинский центр")
            {
                new MenuItem(MenuItemType.About)
                {
                    Text = "О больнице",
                    GetPage = () => new Bririvo.Pages.About()
                },

                new MenuItem(MenuItemType.Contacts)
                {
                    Text = "Контакты и схема проезда",
                    GetPage = () => new Bririvo.Pages.Contacts()
                },

                new MenuItem(MenuItemType.Departments)
                {
                    Text = "Отделения",
                    GetPage = () => new Bririvo.Pages.Departments()
                },

                new MenuItem(MenuItemType.Employees)
                {
                    Text = "Врачи и специалисты",
                    GetPage = () => new Bririvo.Pages.Employees()
                },

                new MenuItem(MenuItemType.Equipments)
                {
                    Text = "Оборудование и технологии",
                    GetPage = () => new Bririvo.Pages.Equipments()
                },

                new MenuItem(MenuItemType.EmployeesAdministration)
                {
                    Text = "Администрация",
                    GetPage = () => new Bririvo.Pages.EmployeesAdministration()
                },

                new MenuItem(MenuItemType.VirtualTour)
                {
                    Text = "3D тур по больнице",
                    GetPage = () => new Bririvo.Pages.VirtualTour()
                },

                new MenuItem(MenuItemType.Tv)
                {
                    Text = "Телеканал медицинского центра",
                    GetPage = () => new Bririvo.Pages.Tv(),
                }
            };
        }
    }
}
