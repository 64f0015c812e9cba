namespace LannoVan.Core
{
    using Constants;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.ComponentModel;
    using System.Collections.ObjectModel;

    using Xamarin.Essentials;
    using Xamarin.Forms;

    using Database;

    using Api;
    using Api.ValueObjects;

    using ViewModels;
    using Helpers;
    using Plugin.Geolocator.Abstractions;
    using Plugins.Geofence;
    using Geofence;
    using System.Runtime.CompilerServices;
    using Plugin.Geolocator;

    /// <summary>
    /// Application subclass whose single instance is reached through Current; Initialize must
    /// finish before any static permission check runs, because those checks dereference
    /// _settingsViewModel.
    /// </summary>
    public class App : Application
    {
        public static readonly Color LinkBlue = Color.FromHex(HexColourConstants.LinkBlue);
        /// <summary>
        /// Both read through to the settings view model loaded in Initialize, so they are only
        /// valid after it has run.
        /// </summary>
        public bool HasPresentedDisclosureView => _settingsViewModel.HasPresentedDisclosure;
        public bool HasGrantedPermission => _settingsViewModel.HasGrantedPermission;
        private AtmAdvancedSearchViewModel advancedSearchViewModel;
        /// <summary>
        /// Raised by CheckLocationWhenInUsePermissionSilently and PromptUserToAllowPermission with
        /// the latest result; the handler attached in Initialize mirrors it into the saved
        /// settings.
        /// </summary>
        public static event Action<bool> PermissionChanged;

        public static bool HideBankingHubsChanges = false;
        public static bool HideJalmelioChanges = true;
        public static bool HideWithdrawCoins = true;

        private static string Version = "2.4.0";

        /// <summary>
        /// Gives "v: 2.4.0" normally, or "Internal testing v: 2.4.0" when IsInternalTestEnvironment
        /// is true.
        /// </summary>
        public static string VersionText => IsInternalTestEnvironment ? "Internal testing v: " + Version : "v: " + Version;

        public static bool IsInternalTestEnvironment = false;

        /// <summary>
        /// These three flags are written by OnEnterBackground just before it changes each service,
        /// and read by OnEnterForeground to restore the same state.
        /// </summary>
        bool lastCompassServiceRunningState;
        bool lastLocatorServiceRunningState;
        bool lastMapIsShowingUserState;

        public MapPage MapPage;
        /// <summary>
        /// Static so the static permission checks can read it; it is null until Initialize loads it
        /// from the database or creates a default.
        /// </summary>
        private static AtmSettingsViewModel _settingsViewModel;

        public MasterPage MasterPage;
        /// <summary>
        /// Thread-safe lazy page; its factory reads the advancedSearchViewModel field at first use,
        /// so it receives the instance loaded in Initialize rather than the null the field holds
        /// when the constructor runs.
        /// </summary>
        private Lazy<InstitutionsListPage> institutionsListPage;

        public NavigationPage NavigationPage;
        public SidebarPage SidebarPage;

        public InstitutionsListPage InstitutionsListPage => institutionsListPage.Value;

        public App(bool inBackground = false)
        {
            institutionsListPage = new Lazy<InstitutionsListPage>(() => new InstitutionsListPage(advancedSearchViewModel), true);

            // Runs all start-up work synchronously inside the constructor, including the database
            // queries that block on .Result.
            Initialize(inBackground);
        }

        /// <summary>
        /// Current app instance
        /// </summary>
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// Is app currently in background mode
        /// </summary>
        public bool InBackground { get; private set; }

        /// <summary>
        /// Initialize all the app shared logic into the app constructor
        /// </summary>
        /// <param name="inBackground">If the app starts in background state</param>
        public void Initialize(bool inBackground)
        {
            // Blocks until the schema update and record validation have finished, so the queries
            // below read a current schema.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await DatabaseInitializer.UpdateIfOutdated(Database).ConfigureAwait(false);
                await DatabaseInitializer.ValidateRecords(Database).ConfigureAwait(false);
            }).ConfigureAwait(false).GetAwaiter().GetResult();

            // Sets the desired accuracy before any listener is started, so the first
            // StartListeningAsync uses it.
            LocatorService.DesiredAccuracy = MapPage.InitialisationLocationAccuracyMax;

            // Load the application context saved into local db
            advancedSearchViewModel = Database
                .QueryAsync<AtmAdvancedSearchViewModel>($"SELECT * FROM {DatabaseConstants.FilterTogglesTable} LIMIT 1").Result
                .FirstOrDefault() ?? new AtmAdvancedSearchViewModel();

            // The first row of the preferences table holds the saved settings; with an empty table
            // a fresh default instance is used, and it reaches the database only when one of its
            // properties changes.
            _settingsViewModel = Database
                .QueryAsync<AtmSettingsViewModel>($"SELECT * FROM {DatabaseConstants.UserPreferencesTable} LIMIT 1").Result
                .FirstOrDefault() ?? new AtmSettingsViewModel();

            // When "always" access is missing, favourite alerts are switched off; the property
            // change fires PropertyChanged, and the handler attached further down saves the
            // settings and disables the geofencing observer.
            AlwaysPermissionGranted += (bool granted) =>
            {
                if (!granted)
                {
                    if (_settingsViewModel.FavouriteATMAlerts)
                        _settingsViewModel.FavouriteATMAlerts = false;
                } 
            };
            // Ignored until the disclosure has been shown; otherwise the update is marshalled to
            // the main thread and skipped when the saved value already matches.
            PermissionChanged += (bool granted) => 
            {
                if (!_settingsViewModel.HasPresentedDisclosure)
                    return;

                MainThread.BeginInvokeOnMainThread(() => 
                {
                    if (_settingsViewModel.HasGrantedPermission == granted)
                        return;
                    
                    _settingsViewModel.HasGrantedPermission = granted;

                    if (!granted)
                    {
                        // A revoked permission clears the disclosure flag, so the disclosure is
                        // treated as not yet shown and later permission checks stop early.
                        _settingsViewModel.HasPresentedDisclosure = false; // to present modal screen on back
                    }
                    else if (granted && !_settingsViewModel.HasPresentedDisclosure)
                    {
                        _settingsViewModel.HasPresentedDisclosure = true; // to present modal screen on back
                    }
                }); 
            };

            // Not awaited; if "always" access turns out to be missing, the check raises
            // AlwaysPermissionGranted(false), which turns favourite alerts off.
            if (_settingsViewModel.FavouriteATMAlerts)
                CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);

            // Stops the geofence plugin from asking for location permission itself; permission
            // requests go through the methods of this class.
            CrossGeofence.RequestLocationPermission = false;

            // This is the first use of FavouriteLocations, which loads favourites from the
            // database; geofencing starts enabled only when permission is granted and favourite
            // alerts are on.
            var favouritesGeofencingObserver = new Geofence.FavouritesGeofencingObserver(FavouriteLocations, _settingsViewModel.HasGrantedPermission && _settingsViewModel.FavouriteATMAlerts);

            // The currency filter is cleared on every start, whatever value was saved.
            advancedSearchViewModel.Currency = "";

            // Blocks on the query; institutions come back sorted by name, and that order is kept
            // in the observable list.
            var institutionsQuery = Database
                .QueryAsync<InstitutionListItemViewModel>($"SELECT * FROM {DatabaseConstants.FilterInstitutionsTable} ORDER BY InstitutionName ASC").Result;

            advancedSearchViewModel.InstitutionList = new ObservableCollection<InstitutionListItemViewModel>(institutionsQuery);

            // The master page becomes the root page and also stays in the MasterPage field for
            // DoInitialSearch.
            MainPage = MasterPage = new MasterPage(advancedSearchViewModel, _settingsViewModel);

            // Save filters on filter change
            advancedSearchViewModel.ViewModelUpdated += async (object s, EventArgs e) =>
            {
                DebugHelpers.L("AdvancedSearchViewModel updated");
                // Every filter change writes the whole view model back to the database.
                await Database.Save(advancedSearchViewModel).ConfigureAwait(false);
            };
            // Any settings property change saves the whole settings row; only FavouriteATMAlerts
            // also switches the geofencing observer on or off.
            _settingsViewModel.PropertyChanged += async (object s, PropertyChangedEventArgs e) =>
            {
                DebugHelpers.L($"SettingsViewModel updated");
                await Database.Save(_settingsViewModel).ConfigureAwait(false);
                if (e.PropertyName == "FavouriteATMAlerts")
                {
                    favouritesGeofencingObserver.IsEnabled = _settingsViewModel.FavouriteATMAlerts;
                }
            };

            // Run these asynchronously so they dont delay the loading page and block the app start
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed

            Task.Run(async () =>
            {
                // Failures are logged and swallowed, so the favourites loaded from the database
                // stay in use when the server cannot be reached.
                try
                {
                    await FavouriteLocations.UpdateWithRemoteServer(Api);
                }
                catch (Exception ex)
                {
                    DebugHelpers.L($"Failed to update favourite ATM/ Post Office/ Banking hubs/ {LinkConstants.CashbackPoints} details: " + ex.Message);
                }
            });

            Task.Run(async () =>
                {
                    try
                    {
                        // The saved copy is written only after the institution list update
                        // succeeds; an exception skips the save.
                        await advancedSearchViewModel.UpdateInstitutionListWithRemoteServer(Api);
                        await Database.Save(advancedSearchViewModel);
                    }
                    catch (Exception ex)
                    {
                        DebugHelpers.L("Failed to complete advanced search calls: " + ex.Message);
                    }
                }).ConfigureAwait(false);

            // A start in background state goes straight through the background path, which sets
            // InBackground.
            if (inBackground)
                OnEnterBackground();
        }

        /// <summary>
        /// Shows a saved favourite on the map; an identity with no matching favourite does nothing.
        /// NavigationPage and MapPage must already be assigned.
        /// </summary>
        public async Task DisplayFavouriteLocation(LocationIdentity locationIdentity)
        {
            var location = FavouriteLocations.FirstOrDefault(a => a.Identity.Equals(locationIdentity));

            if (location == null)
                return;

            // Pops back to the root page first, so the map is on screen when the location is
            // displayed.
            await NavigationPage.Navigation.PopToRootAsync();

            MapPage.DisplayFavouriteLocation(location);
        }

        /// <summary>
        /// Runs the master page's first search only once the tutorial has been shown and location
        /// permission has been granted in the app settings; otherwise it logs and returns.
        /// </summary>
        public async Task DoInitialSearch()
        {
            if (!_settingsViewModel.HasPresentedTutorial)
            {
                DebugHelpers.L("Currently showing tutorial, dont trigger initial search!");
                return;
            }

            if (!App.Current.HasGrantedPermission)
            {
                DebugHelpers.L("Denied permission to use location");
                return;
            }
            
            if (MasterPage != null)
                await MasterPage.DoInitialSearch().ConfigureAwait(false);
        }

        protected override void OnStart()
        {
            // App started
            DebugHelpers.L("App is starting");
        }

        protected override void OnSleep()
        {
            DebugHelpers.L("App is going to sleep 😴");

            // On iOS this handler only logs; OnEnterBackground is not called from here.
            if (Device.RuntimePlatform != Device.iOS)
                OnEnterBackground();
        }

        /// <summary>
        /// Repeated calls are ignored while InBackground is set; the caller is blocked until the
        /// main-thread work below has finished.
        /// </summary>
        public void OnEnterBackground()
        {
            if (InBackground)
                return;

            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Set before the listener restarts, so StartLocationListener picks the one-second
                // background interval.
                InBackground = true;

                bool hasAlwaysPermission = await CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);

                DebugHelpers.L("App is entering background");

                // locator, recorded before it is stopped or restarted
                lastLocatorServiceRunningState = LocatorService?.IsListening ?? false;

                // With "always" access the listener is restarted for background tracking; without
                // it, location updates stop.
                if (hasAlwaysPermission)
                {
                    DebugHelpers.L($"App has background permission to track user location in background");
                    // Track user position on the background through location listener
                    await StartLocationListener(true);
                }
                else
                {
                    DebugHelpers.L($"App does not have background permission to track user location in background");
                    await StopLocationListener();
                }

                // The user dot stays visible only while background tracking continues; its state
                // before is kept for the return to the foreground.
                if (MapPage != null)
                {
                    lastMapIsShowingUserState = MapPage.Map.IsShowingUser;
                    MapPage.Map.IsShowingUser = hasAlwaysPermission;
                }

                // compass, recorded before it is stopped or started
                lastCompassServiceRunningState = Compass.IsMonitoring;

                // The compass follows the same rule as the locator: it keeps running only with
                // "always" access.
                if (hasAlwaysPermission)
                    StartCompassListener();
                else
                    StopCompassListener();

                // database

                if (advancedSearchViewModel?.HasChanged() ?? false)
                    await Database.Save(advancedSearchViewModel).ConfigureAwait(false);
            }).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// As with OnSleep, iOS only logs here and does not call OnEnterForeground.
        /// </summary>
        protected override void OnResume()
        {
            DebugHelpers.L("App is resuming");

            if (Device.RuntimePlatform != Device.iOS)
                OnEnterForeground();
        }

        /// <summary>
        /// Ignored when not in background; InBackground is cleared before the listener restarts, so
        /// the restart uses the fast foreground interval.
        /// </summary>
        public void OnEnterForeground()
        {
            if (!InBackground)
                return;

            InBackground = false;

            DebugHelpers.L("App is entering foreground");

            // Not waited for: a location permission request on the way needs the main thread to
            // show and answer its prompt.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {

                // CheckIfPermissionChanged is set after the system settings were opened from
                // PromptUserToAllowPermission; while it is true, the when-in-use check runs even
                // if HasGrantedPermission is false.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Check it didnt already check
                    if (CheckIfPermissionChanged)
                    {
                        if (await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false))
                        {
                            // A grant made in the system settings is written straight into the
                            // saved settings, and the property changes save them.
                            _settingsViewModel.HasPresentedDisclosure = true;
                            _settingsViewModel.HasGrantedPermission = true;
                        }
                        // Cleared so that only the first return after opening the settings
                        // rechecks the permission.
                        CheckIfPermissionChanged = false;
                    }
                }

                // locator, restarted so that it leaves the background interval
                if (lastLocatorServiceRunningState && _settingsViewModel.HasGrantedPermission)
                {
                    // Restarted only if it was listening before going to background and permission
                    // is still granted in the settings.
                    await StartLocationListener(true).ConfigureAwait(false);
                }

                // The user dot comes back only if it was showing before and the locator is
                // actually listening now.
                if (MapPage != null)
                    MapPage.Map.IsShowingUser = lastMapIsShowingUserState && LocatorService.IsListening;

                // compass
                if (lastCompassServiceRunningState)
                {
                    // Restarted only when it was monitoring before; it is not stopped here
                    // otherwise.
                    StartCompassListener();
                }

                // database
                advancedSearchViewModel?.TriggerViewModelChanged();

            });
        }

        /// <summary>
        /// Returns whether the geolocator is listening after the call; forceRestart stops and
        /// starts it again so the interval and background settings match the current state.
        /// </summary>
        public async Task<bool> StartLocationListener(bool forceRestart = false)
        {
            // Passes false so that no in-app alert or settings screen is shown, though an OS
            // permission request can still appear; a false result stops any running listener.
            bool allowed = await CheckLocationPermissionOrPromptUserToAllow(false, false).ConfigureAwait(false);

            if (!allowed)
            {
                if (LocatorService.IsListening)
                    await StopLocationListener().ConfigureAwait(false);

                return false;
            }

            // Without forceRestart an active listener is kept as it is.
            if (LocatorService.IsListening && !forceRestart)
                return true;

            if (forceRestart)
                await StopLocationListener().ConfigureAwait(false);

            try
            {
                // Background updates are enabled only when "always" access is confirmed.
                bool allowBackgroundUpdate = await CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);

                // In the foreground 1000 / 60 gives about 16.7 ms between updates; in the
                // background updates come at most once a second. The minimum distance passed below
                // is 0.
                var minimumTime = InBackground ? TimeSpan.FromSeconds(1) : TimeSpan.FromMilliseconds(1000.0 / 60.0); // 1 frame at 60fps

                return await LocatorService.StartListeningAsync(minimumTime, 0, false, new ListenerSettings
                {
                    AllowBackgroundUpdates = allowBackgroundUpdate,
                    PauseLocationUpdatesAutomatically = false,
                });
            }
            catch (Exception ex)
            {
                DebugHelpers.L($"{nameof(StartLocationListener)} Error starting listener service: " + ex);
                // Any start failure is logged and reported as false rather than thrown.
                return false;
            }
        }

        public async Task<bool> StopLocationListener()
        {
            // Returns the plugin's stop result; it is called without checking IsListening first.
            return await LocatorService.StopListeningAsync();
        }

        /// <summary>
        /// Does nothing if the compass is already monitoring; an unsupported compass or any other
        /// start error is logged and swallowed.
        /// </summary>
        public void StartCompassListener()
        {
            if (!Compass.IsMonitoring)
            {
                try
                {
                    Compass.Start(SensorSpeed.Default);

                }
                catch (FeatureNotSupportedException)
                {
                    DebugHelpers.L("StartCompassListener Compass not supported");
                    // Feature not supported on device
                }
                catch (Exception ex)
                {
                    DebugHelpers.L(ex, 0, "StartCompassListener error");
                    // Other error has occurred.
                }
            }
        }

        /// <summary>
        /// Unlike the start method, stopping does not check IsMonitoring first; all errors are
        /// logged and swallowed.
        /// </summary>
        public void StopCompassListener()
        {
            try
            {
                Compass.Stop();
            }
            catch (FeatureNotSupportedException ex)
            {
                DebugHelpers.L(ex, 0, "StopCompassListener Compass not supported with device!");
                // Feature not supported on device
            }
            catch (Exception ex)
            {
                DebugHelpers.L(ex, 0, "StopCompassListener error");
                // Other error has occurred.
            }
        }

        /// <summary>
        /// The geolocator plugin instance is fetched once, on first use.
        /// </summary>
        static readonly Lazy<IGeolocator> locatorService = new Lazy<IGeolocator>(() => CrossGeolocator.Current);
        public static IGeolocator LocatorService => locatorService.Value;

        /// <summary>
        /// The geofence instance is created on the main thread, and ExecutionAndPublication ensures
        /// the factory runs only once even with concurrent first calls.
        /// </summary>
        static readonly Lazy<IGeofence> geofenceService = new Lazy<IGeofence>(
            () => MainThread.InvokeOnMainThreadAsync(() => CrossGeofence.Current).ConfigureAwait(false).GetAwaiter().GetResult(), // Requires device permissions
            LazyThreadSafetyMode.ExecutionAndPublication);
        /// <summary>
        /// Every access blocks on a silent "always" permission check; without that access it
        /// returns null, and the denied check also raises AlwaysPermissionGranted(false).
        /// </summary>
        public static IGeofence GeofenceService => CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false).GetAwaiter().GetResult() ? geofenceService.Value : null;
        
        static readonly Lazy<ISQLiteConnectionFactory> databaseConnectionFactory = new Lazy<ISQLiteConnectionFactory>(() => DependencyService.Get<ISQLiteConnectionFactory>());
        public static ISQLiteConnectionFactory DatabaseConnectionFactory => databaseConnectionFactory.Value;
        /// <summary>
        /// One shared async connection, obtained from the platform connection factory on first use.
        /// </summary>
        static readonly Lazy<SQLite.SQLiteAsyncConnection> database = new Lazy<SQLite.SQLiteAsyncConnection>(() => DatabaseConnectionFactory.GetConnection());
        public static SQLite.SQLiteAsyncConnection Database => database.Value;

        private static readonly Lazy<ApiClient> api = new Lazy<ApiClient>(() => new ApiClient());
        public static ApiClient Api => api.Value;

        /// <summary>
        /// Favourites are loaded from the database synchronously on first access, which happens in
        /// Initialize when the geofencing observer is built.
        /// </summary>
        private static readonly Lazy<FavouritesRepository> favouriteLocations = new Lazy<FavouritesRepository>(() => FavouritesRepository.LoadFromDatabase(Database).ConfigureAwait(false).GetAwaiter().GetResult(), LazyThreadSafetyMode.ExecutionAndPublication);
        public static FavouritesRepository FavouriteLocations => favouriteLocations.Value;

        private static readonly Lazy<IScreenReaderState> screenReaderState = new Lazy<IScreenReaderState>(() => DependencyService.Get<IScreenReaderState>());
        /// <summary>
        /// False when no IScreenReaderState implementation is registered with the
        /// DependencyService.
        /// </summary>
        public static bool IsScreenReaderEnabled => screenReaderState.Value?.IsScreenReaderEnabled() ?? false;

        /// <summary>
        /// Raised only with false, when the silent "always" check finds the permission not granted.
        /// </summary>
        public static event Action<bool> AlwaysPermissionGranted;
        /// <summary>
        /// Set on iOS after the system settings were opened while permission was granted; read by
        /// the when-in-use check and by OnEnterForeground, which clears it.
        /// </summary>
        public bool CheckIfPermissionChanged = false;
        
        /// <summary>
        /// Asks the OS only when the tutorial has been shown, permission was granted in the app and
        /// the disclosure was presented; for example, granted with no disclosure returns false
        /// without any OS call. A status other than Granted raises AlwaysPermissionGranted(false).
        /// </summary>
        public static async Task<bool> CheckLocationAlwaysUsePermissionSilently()
        {
            if (!_settingsViewModel.HasPresentedTutorial || !_settingsViewModel.HasGrantedPermission ||
                (_settingsViewModel.HasGrantedPermission && !_settingsViewModel.HasPresentedDisclosure))
            {
                DebugHelpers.L("CheckLocationAlwaysUsePermissionSilently Dont ask for permission! " +
                (_settingsViewModel.HasPresentedTutorial ? "Has shown tutorial" : "Is showing tutorial") +
                ",  has " + (_settingsViewModel.HasGrantedPermission ? "granted permission" : "not granted permission"));
                return false;
            }

            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>().ConfigureAwait(false);

            if (status == PermissionStatus.Granted)
                return true;
            else
            {
                DebugHelpers.L($"{nameof(CheckLocationAlwaysUsePermissionSilently)} No user permissions given to use user location always, status: {status}");
                AlwaysPermissionGranted?.Invoke(false);
            }

            return false;
        }
        
        /// <summary>
        /// Reaches the OS check when the tutorial has been shown, permission was granted or a
        /// recheck is pending, and a granted permission has its disclosure presented; for example,
        /// granted false with CheckIfPermissionChanged true still checks. Every OS check raises
        /// PermissionChanged with its result.
        /// </summary>
        public static async Task<bool> CheckLocationWhenInUsePermissionSilently()
        {
            if (!_settingsViewModel.HasPresentedTutorial || (!_settingsViewModel.HasGrantedPermission && !Current.CheckIfPermissionChanged) ||
                (_settingsViewModel.HasGrantedPermission && !_settingsViewModel.HasPresentedDisclosure))
            {
                DebugHelpers.L("CheckLocationWhenInUsePermissionSilently Dont ask for permission! " +
                    (_settingsViewModel.HasPresentedTutorial ? "Has shown tutorial" : "Is showing tutorial") +
                    ",  has " + (_settingsViewModel.HasGrantedPermission ? "granted permission" : "not granted permission"));
                return false;
            }

            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().ConfigureAwait(false);

            if (status == PermissionStatus.Granted)
            {
                PermissionChanged?.Invoke(true);
                return true;
            }
            else
                PermissionChanged?.Invoke(false);

            DebugHelpers.L($"{nameof(CheckLocationWhenInUsePermissionSilently)} No user permissions given to use user location when in use, status: {status}");

            return false;
        }
        
        // IPhone require permissions each time we use them. Has Android Permission.CheckStatus will return Denied forever unless user manually overwrote
        // Always ask if location is allowed silently and then trigger the permission prompt request
        public static async Task<bool> CheckLocationPermissionOrPromptUserToAllow(bool showGoToSettingsModal = true, bool checkForAlwaysPermissionType = false)
        {
            var permission = PermissionStatus.Unknown;
            // The "always" check runs only when the when-in-use check returned false.
            if (await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false) || await CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false))
            {
                return true;
            }
            else
            {
                // To request permissions:
                permission = PermissionStatus.Unknown;

                // If the user has not granted permission in the app, no OS request is made and the
                // result is treated as denied.
                if (!App.Current.HasGrantedPermission)
                    permission = PermissionStatus.Denied;

                else if (Device.RuntimePlatform == Device.iOS && Xamarin.Essentials.DeviceInfo.Version.Major >= PhoneVersionConstants.iOS_14)
                {
                    // On iOS 14 and later the request is for when-in-use access, made on the main
                    // thread.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(false);
                    }).ConfigureAwait(false);

                    // We must wait until user replies to prompt message to continue check
                    if (permission == PermissionStatus.Unknown)
                    {
                        // While the status is still Unknown, it is checked again every 50 ms on
                        // the main thread until the user answers the prompt.
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            while ((permission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().ConfigureAwait(false)) == PermissionStatus.Unknown)
                            {
                                // Wait interval so it doesnt keep sending request when permission is unknown
                                await Task.Delay(50);
                            }
                        }).ConfigureAwait(false);
                    }
                }
                else if (Device.RuntimePlatform == Device.Android && Xamarin.Essentials.DeviceInfo.Version.Major >= PhoneVersionConstants.Android_11)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }
                else
                {
                    // Not fully supported, so reverting to initial behaviour
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // Older platform versions request "always" access directly.
                        permission = await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }

                // A request that was not granted is followed by a silent when-in-use check, which
                // also raises PermissionChanged with its result.
                bool hasWhenInUse = permission == PermissionStatus.Granted;

                if (!hasWhenInUse)
                    hasWhenInUse = await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false);

                if (hasWhenInUse)
                {
                    return true;
                }

                // Only with showGoToSettingsModal does a denial lead to the in-app alert;
                // otherwise the method returns false.
                if (showGoToSettingsModal)
                {
                    return await PromptUserToAllowPermission(checkForAlwaysPermissionType).ConfigureAwait(false);
                }
            }

            return false;
        }

        /// <summary>
        /// Shows an in-app alert explaining the needed permission; on acceptance it asks the OS,
        /// and if that is still refused it opens the system settings. Returns true only when a
        /// grant is confirmed before the settings are opened, and rethrows any exception after
        /// logging it.
        /// </summary>
        public static async Task<bool> PromptUserToAllowPermission(bool mustBeAlwaysPermissionType = false)
        {
            var hasPermissions = false;
            // Without a main page there is nothing to show the alert on, so the result is false.
            var mainPage = App.Current.MainPage;
            if (mainPage == null)
            {
                DebugHelpers.L($"PromptUserToAllowPermission: {nameof(App.MainPage)} was null");
                return hasPermissions;
            }

            try
            {
                // show prompt
                var messageBody = mustBeAlwaysPermissionType ?
                        LinkConstants.PermissionPrompt.AlwaysText :
                        LinkConstants.PermissionPrompt.WhileUsingText;

                var showSettings = false;

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    showSettings = await mainPage.DisplayAlert(
                            LinkConstants.PermissionPrompt.PromptTitleText,
                            messageBody,
                            LinkConstants.PermissionPrompt.AcceptText,
                            LinkConstants.PermissionPrompt.CancelText)
                        .ConfigureAwait(false);
                }).ConfigureAwait(false);

                // Cancelling the alert returns false with no OS request and no settings screen.
                if (!showSettings)
                {
                    // User denied our permissions dialog. Therefore wont open in-send-settings either
                    return hasPermissions;
                }

                // Stays Denied if no request runs, such as when a when-in-use request is refused
                // in the Android branch.
                var status = PermissionStatus.Denied;

                // Android requires different request methods
                if (mustBeAlwaysPermissionType && Device.RuntimePlatform == Device.Android && Xamarin.Essentials.DeviceInfo.Version.Major >= PhoneVersionConstants.Android_11)
                {
                    // Android: 
                    if (!await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false))
                    {
                        // Know we dont have LocationWhenInUse
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // PROMPT user for location when in use first
                            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(false);
                        }).ConfigureAwait(false);

                        if (status == PermissionStatus.Granted)
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                // Then user for this always permission access
                                status = await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(false);
                            }).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // Already have location when in use, so we directly request always permission
                            status = await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(false);
                        }).ConfigureAwait(false);
                    }
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        status = mustBeAlwaysPermissionType ?
                            await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(false) :
                            await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }

                // A refused request opens the settings only when "always" was wanted or
                // when-in-use is still missing; otherwise the method returns false with nothing
                // more shown.
                if (status != PermissionStatus.Granted)
                {
                    // Was requesting for always, or when in use is not granted either
                    if (mustBeAlwaysPermissionType || !await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false))
                    {
                        // "Always" access may already be granted even though the request did not
                        // return Granted; that case counts as success.
                        if (await CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false))
                        {
                            hasPermissions = true;
                            PermissionChanged?.Invoke(true);
                            return hasPermissions;
                        }

                        // Opening the settings does not wait for the user to return, so the method
                        // then reports false.
                        await MainThread.InvokeOnMainThreadAsync(Xamarin.Essentials.AppInfo.ShowSettingsUI).ConfigureAwait(false);

                        // iOS: When opening our app permissions can be set manually. So we have to re check permissions upon opening
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            if (_settingsViewModel.HasGrantedPermission == true)
                            {
                                // Makes OnEnterForeground recheck the permission on return, since
                                // it may have been changed by hand in the settings.
                                App.Current.CheckIfPermissionChanged = true;
                            }
                        }
                    }
                }
                else
                {
                    // A direct grant raises PermissionChanged(true), so the saved settings follow.
                    hasPermissions = true;
                    PermissionChanged?.Invoke(true);

                    return hasPermissions;
                }
            }
            catch (Exception ex)
            {
                DebugHelpers.L(ex, 0, "PromptUserToAllowPermission failed to DisplayAlert or ShowSettingsUI");
                // The exception is logged and then passed on to the caller unchanged.
                throw;
            }

            // Reached after the settings were opened, or when only the "always" request was
            // refused while when-in-use access was confirmed; both cases give false.
            return hasPermissions;
        }
    }
}
