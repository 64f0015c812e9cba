/*
 * The Xamarin.Forms application, which exposes lazily created shared services as static
 * properties: geolocator, geofence, SQLite connection, ApiClient, favourites repository and screen
 * reader state. Construction runs the database update and validation, loads the saved filter and
 * settings rows, builds the MasterPage, wires handlers that save those view models back, and
 * starts server refreshes in the background. Outside iOS, OnSleep and OnResume call
 * OnEnterBackground and OnEnterForeground. These record which of the location listener, the map's
 * user display and the compass were active, and restore them later. The static helpers check and
 * request the LocationWhenInUse and LocationAlways permissions per platform.
 */
using LannoVan.Api;
using LannoVan.Api.Entities;
using LannoVan.Api.ValueObjects;
using LannoVan.Database;
using LannoVan.Geofence;
using LannoVan.Helpers;
using LannoVan.ViewModels;
using Plugin.Geofence;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LannoVan.Constants.PhoneVersionConstants;
using XLabs.Ioc;
using static LannoVan.Database.DatabaseInitializer;

namespace LannoVan
{
    public class App : Application
    {
        private static readonly Lazy<IGeolocator> locatorService =
            new Lazy<IGeolocator>(() => CrossGeolocator.Current);

        /// <summary>
        /// The geofence is fetched on the main thread and blocked on with Result;
        /// ExecutionAndPublication lets only one thread run this factory.
        /// </summary>
        private static readonly Lazy<IGeofence> geofenceService =
            new Lazy<IGeofence>(() => MainThread.InvokeOnMainThreadAsync(() => CrossGeofence.Current).Result, LazyThreadSafetyMode.ExecutionAndPublication);
        private static readonly Lazy<ISQLiteConnectionFactory> databaseConnectionFactory =
                                                new Lazy<ISQLiteConnectionFactory>(() => Resolver.Resolve<ISQLiteConnectionFactory>());
        /// <summary>
        /// The first read of Database also resolves DatabaseConnectionFactory, because the
        /// connection comes from it.
        /// </summary>
        private static readonly Lazy<SQLite.SQLiteAsyncConnection> database =
                                                new Lazy<SQLite.SQLiteAsyncConnection>(() => DatabaseConnectionFactory.GetConnection());
        private static readonly Lazy<ApiClient> api =
                                                new Lazy<ApiClient>(() => new ApiClient());
        /// <summary>
        /// The first reader blocks while favourites load from the database; ExecutionAndPublication
        /// keeps the load to one run even when Initialize and its background task both read it.
        /// </summary>
        private static readonly Lazy<FavouritesRepository> favouriteLocations =
                                                new Lazy<FavouritesRepository>(() => FavouritesRepository.LoadFromDatabase(Database).ConfigureAwait(false).GetAwaiter().GetResult(), LazyThreadSafetyMode.ExecutionAndPublication);
        private static readonly Lazy<IScreenReaderState> screenReaderState = new Lazy<IScreenReaderState>(() => Resolver.Resolve<IScreenReaderState>());

        /// <summary>
        /// Loaded in Initialize and shared by MasterPage, InstitutionsListPage and the save
        /// handlers, so all of them see the same filter state.
        /// </summary>
        private AtmAdvancedSearchViewModel advancedSearchViewModel;
        /// <summary>
        /// These three flags are written by OnEnterBackground and read by OnEnterForeground to
        /// restore only what was active before.
        /// </summary>
        private bool lastCompassServiceRunningState;
        private bool lastLocatorServiceRunningState;
        private bool lastMapIsShowingUserState;

        public MapPage MapPage;

        public MasterPage MasterPage;

        public NavigationPage NavigationPage;
        /// <summary>
        /// Static so the handler on the static AlwaysPermissionGranted event can switch alerts off.
        /// </summary>
        private static AtmSettingsViewModel _settingsViewModel;
        public SidebarPage SidebarPage;
        private Lazy<InstitutionsListPage> institutionsListPage;
        public InstitutionsListPage InstitutionsListPage => institutionsListPage.Value;

        /// <summary>
        /// In this class it is raised only by CheckLocationAlwaysUsePermissionSilently, and only
        /// with false, whenever Always permission is not granted.
        /// </summary>
        public static event Action<bool> AlwaysPermissionGranted;

        public App(bool inBackground = false)
        {
            // The lambda reads advancedSearchViewModel when the page is first requested, so it
            // gets the instance Initialize loads rather than the null field at this point.
            institutionsListPage = new Lazy<InstitutionsListPage>(() => new InstitutionsListPage(advancedSearchViewModel), isThreadSafe: true);
            Initialize(inBackground);
        }

        public static App Current => ((App)Application.Current);

        /// <summary>
        /// Set only by OnEnterBackground and OnEnterForeground; StartLocationListener uses it to
        /// pick the update interval.
        /// </summary>
        public bool InBackground { get; private set; }

        public void Initialize(bool inBackground)
        {
            // Runs before the queries below so they read tables that are already updated and
            // validated; the blocking waits make Initialize fully synchronous.
            UpdateIfOutdated(Database).ConfigureAwait(false).GetAwaiter().GetResult();
            ValidateRecords(Database).ConfigureAwait(false).GetAwaiter().GetResult();
            LocatorService.DesiredAccuracy = MapPage.InitialisationLocationAccuracyMax;
            // Takes the first saved filter row, or a default instance when the table is empty.
            advancedSearchViewModel = Database.QueryAsync<AtmAdvancedSearchViewModel>($"SELECT * FROM {DatabaseConstants.FilterTogglesTable} LIMIT 1").Result.FirstOrDefault() ?? new AtmAdvancedSearchViewModel();
            _settingsViewModel = Database.QueryAsync<AtmSettingsViewModel>($"SELECT * FROM {DatabaseConstants.UserPreferencesTable} LIMIT 1").Result.FirstOrDefault() ?? new AtmSettingsViewModel();
            // Added again on every Initialize call, because the event is static and outlives the
            // instance.
            AlwaysPermissionGranted += granted =>
            {
                if (!granted && _settingsViewModel.FavouriteATMAlerts)
                    _settingsViewModel.FavouriteATMAlerts = false;
            };

            if (_settingsViewModel.FavouriteATMAlerts)
            {
                // Not awaited; only the check's side effect matters, since a missing Always
                // permission raises AlwaysPermissionGranted(false) and switches alerts off.
                CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);
            }

            CrossGeofence.RequestLocationPermission = false;
            // Reading FavouriteLocations triggers its blocking lazy load; the observer starts
            // enabled only when alerts are on, and the settings handler below keeps it in step.
            var favouritesGeofencingObserver = new FavouritesGeofencingObserver(FavouriteLocations, _settingsViewModel.FavouriteATMAlerts);

            // Just seed the data from the file and defer to the server to get the latest data
            advancedSearchViewModel.Currency = "All";
            // Seeds the institution filter list from the local table, sorted by name, until the
            // server refresh below replaces it.
            var institutionListItems = Database.QueryAsync<InstitutionListItemViewModel>($"SELECT * FROM {DatabaseConstants.FilterInstitutionsTable} ORDER BY InstitutionName ASC").Result;
            advancedSearchViewModel.InstitutionList = new System.Collections.ObjectModel.ObservableCollection<InstitutionListItemViewModel>(institutionListItems);
            // MainPage and MasterPage refer to the same instance.
            MainPage = MasterPage = new MasterPage(advancedSearchViewModel, _settingsViewModel);

            // Each update saves the whole view model without waiting for the write.
            advancedSearchViewModel.ViewModelUpdated += (s, e) => {
                DebugHelpers.L("AdvancedSearchViewModel updated");
                Database.Save(advancedSearchViewModel).ConfigureAwait(false);
            };

            // Any settings property change is saved; only a FavouriteATMAlerts change also toggles
            // the geofencing observer.
            _settingsViewModel.PropertyChanged += (s, e) => {
                DebugHelpers.L("SettingsViewModel updated");
                Database.Save(_settingsViewModel).ConfigureAwait(false);
                if (e.PropertyName == nameof(AtmSettingsViewModel.FavouriteATMAlerts))
                {
                    favouritesGeofencingObserver.IsEnabled = _settingsViewModel.FavouriteATMAlerts;
                }
            };

            // The two refreshes run concurrently off the UI thread, and a failure in either is
            // only logged.
            Task.Run(async () =>
            {
                try
                {
                    await FavouriteLocations.UpdateWithRemoteServer(Api);
                } catch (Exception ex)
                {
                    DebugHelpers.L($"Failed to update favourite ATM/ Post Office details: {ex.Message}");
                }
            });

            Task.Run(async () =>
            {
                try
                {
                    await advancedSearchViewModel.UpdateInstitutionListWithRemoteServer(Api);
                    // Saved after the refresh so the institution list fetched from the server
                    // persists.
                    await Database.Save(advancedSearchViewModel);
                } catch (Exception ex)
                {
                    DebugHelpers.L($"Failed to complete advanced search calls: {ex.Message}");
                }
            });

            if (inBackground)
            {
                // An app created while already in the background applies the background state at
                // once, blocking until it finishes.
                OnEnterBackground().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// An identity not among the favourites returns without navigating; otherwise the stack is
        /// popped to its root so the map is shown before the location is displayed.
        /// </summary>
        public async Task DisplayFavouriteLocation(LocationIdentity locationIdentity)
        {
            var location = FavouriteLocations.FirstOrDefault(a => a.Identity.Equals(locationIdentity));
            if (location == null)
            {
                return;
            }
            await NavigationPage.Navigation.PopToRootAsync();
            MapPage.DisplayFavouriteLocation(location);
        }

        public Task DoInitialSearch()
        {
            // Returns null rather than a task when MasterPage is unset, so callers that await it
            // need a null check.
            return MasterPage?.DoInitialSearch();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            DebugHelpers.L("App is starting");
        }

        protected override async void OnSleep()
        {
            DebugHelpers.L("App is going to sleep 😴");
            // iOS calls the 'OnSleep' even when the mapPage appears but we don't want to stop the geolocator.
            // iOS uses the navigation page class but android uses the tabbed page... so this is logic dependent on that.
            var shouldListenPermanentlyOnIos = Device.RuntimePlatform == Device.iOS;
            if (!shouldListenPermanentlyOnIos) {
                await OnEnterBackground();
            }
        }

        public async Task OnEnterBackground()
        {
            // The flag makes repeated calls no-ops until OnEnterForeground clears it.
            if (InBackground) return;
            InBackground = true;
            // A failed check also raises AlwaysPermissionGranted(false), which turns favourite
            // alerts off.
            var hasAlwaysPermission = await CheckLocationAlwaysUsePermissionSilently();
            DebugHelpers.L("App is entering background");

            // Remembered before it is stopped or restarted, so OnEnterForeground only restarts
            // what was running when the app left.
            lastLocatorServiceRunningState = LocatorService?.IsListening ?? false;
            if (hasAlwaysPermission)
            {
                DebugHelpers.L("App has background permission to track user location in background");
                // The forced restart happens after InBackground is set, so the listener restarts
                // with the 1 s background interval and background updates allowed.
                await StartLocationListener(forceRestart: true);
            }
            else
            {
                DebugHelpers.L("App does not have background permission to track user location in background");
                await StopLocationListener();
            }

            if (MapPage != null)
            {
                // The map only shows the user while backgrounded if location can keep updating;
                // what it showed before is kept for the foreground.
                lastMapIsShowingUserState = MapPage.Map.IsShowingUser;
                MapPage.Map.IsShowingUser = hasAlwaysPermission;
            }

            // Remembered before the compass is stopped or started.
            lastCompassServiceRunningState = Compass.IsMonitoring;
            if (hasAlwaysPermission)
            {
                StartCompassListener();
            }
            else
            {
                StopCompassListener();
            }
            // The filters are saved only when HasChanged reports a change.
            if (advancedSearchViewModel?.HasChanged() == true)
            {
                await Database.Save(advancedSearchViewModel).ConfigureAwait(false);
            }
        }

        protected override async void OnResume()
        {
            DebugHelpers.L("App is resuming");
            // iOS calls the 'OnResume' even when the mapPage appears but we don't want to stop the geolocator.
            // iOS uses the navigation page class but android uses the tabbed page... so this is logic dependent on that.
            var shouldListenPermanentlyOnIos = Device.RuntimePlatform == Device.iOS;
            if (!shouldListenPermanentlyOnIos) {
                await OnEnterForeground();
            }
        }

        public async Task OnEnterForeground()
        {
            // Mirrors the guard in OnEnterBackground, so only one foreground transition runs per
            // background transition.
            if (!InBackground) return;
            InBackground = false;
            DebugHelpers.L("App is entering foreground");

            // Restarted so the listener leaves the background settings and interval.
            if (lastLocatorServiceRunningState)
            {
                // The restart happens after InBackground is cleared, so the listener gets the
                // foreground interval of about 16.7 ms.
                await StartLocationListener(forceRestart: true);
            }

            if (MapPage != null)
            {
                // The user marker is shown again only if it was shown before and the listener is
                // actually running after the restart.
                MapPage.Map.IsShowingUser = lastMapIsShowingUserState && LocatorService.IsListening;
            }

            if (lastCompassServiceRunningState)
            {
                StartCompassListener();
            }

            // Raises the view model's change notification so anything bound to it refreshes after
            // the resume.
            advancedSearchViewModel?.TriggerViewModelChanged();
        }

        /// <summary>
        /// Returns whether the locator ends up listening; without permission it stops any running
        /// listener and returns false, and any start error is logged and returns false.
        /// </summary>
        public async Task<bool> StartLocationListener(bool forceRestart = false)
        {
            // Checks without the settings modal, so this can run on lifecycle transitions without
            // prompting the user.
            if (!await CheckLocationPermissionOrPromptUserToAllow(showGoToSettingsModal: false).ConfigureAwait(false))
            {
                if (LocatorService.IsListening)
                {
                    await StopLocationListener().ConfigureAwait(false);
                }
                return false;
            }

            // An already running listener is kept unless a restart is forced to apply new
            // settings.
            if (LocatorService.IsListening && !forceRestart)
            {
                return true;
            }

            if (forceRestart)
            {
                await StopLocationListener();
            }

            try
            {
                var hasBackgroundAuth = await CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);
                // Background uses 1 s between updates; foreground uses 1000 / 60 ≈ 16.67 ms, about
                // 60 updates a second.
                var minTime = InBackground
                                  ? TimeSpan.FromSeconds(1)
                                  : TimeSpan.FromMilliseconds(1000.0 / 60);
                // A minimum distance of 0 means updates are not filtered by movement; background
                // updates are allowed only with Always permission.
                return await LocatorService.StartListeningAsync(
                           minTime,
                           0,
                           false,
                           new ListenerSettings
                           {
                               AllowBackgroundUpdates = hasBackgroundAuth,
                               PauseLocationUpdatesAutomatically = false
                           });
            }
            catch (Exception ex)
            {
                DebugHelpers.L($"Error starting listener service: {ex}");
                return false;
            }
        }

        public async Task<bool> StopLocationListener()
        {
            return await LocatorService.StopListeningAsync();
        }

        public void StartCompassListener()
        {
            // Checked first so Start is not called on a compass that is already monitoring.
            if (!Compass.IsMonitoring)
            {
                try
                {
                    Compass.Start(SensorSpeed.Default);
                }
                catch (FeatureNotSupportedException)
                {
                    // Feature not supported on device
                    DebugHelpers.L("Compass not supported");
                }
                catch (Exception ex)
                {
                    // Other error has occurred.
                    DebugHelpers.L(ex, message: "Compass not supported");
                }
            }
        }

        public void StopCompassListener()
        {
            Compass.Stop();
        }

        public static IGeolocator LocatorService => locatorService.Value;

        public static IGeofence GeofenceService
        {
            // Blocks on the permission check at each read and returns null without Always
            // permission; the first granted read creates the geofence on the main thread.
            get
            {
                if (!CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    return null;
                }

                return geofenceService.Value;
            }
        }

        public static ISQLiteConnectionFactory DatabaseConnectionFactory => databaseConnectionFactory.Value;

        public static SQLite.SQLiteAsyncConnection Database => database.Value;

        public static ApiClient Api => api.Value;

        public static FavouritesRepository FavouriteLocations => favouriteLocations.Value;

        /// <summary>
        /// A null resolved service reads as false.
        /// </summary>
        public static bool IsScreenReaderEnabled => screenReaderState.Value?.IsScreenReaderEnabled() ?? false;


        /// <summary>
        /// Every failed check raises AlwaysPermissionGranted(false), so its handlers run each time
        /// the check fails, not just once.
        /// </summary>
        public static async Task<bool> CheckLocationAlwaysUsePermissionSilently()
        {
            var hasPermission = await Permissions.CheckStatusAsync<Permissions.LocationAlways>().ConfigureAwait(continueOnCapturedContext: false);
            if (hasPermission == PermissionStatus.Granted)
            {
                return true;
            }

            DebugHelpers.L($"No user permissions given to use user location always: {hasPermission}");
            AlwaysPermissionGranted?.Invoke(false);
            return false;
        }

        public static async Task<bool> CheckLocationWhenInUsePermissionSilently()
        {
            var hasPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().ConfigureAwait(continueOnCapturedContext: false);
            if (hasPermission == PermissionStatus.Granted)
            {
                return true;
            }

            DebugHelpers.L($"No user permissions given to use user location when in use: {hasPermission}");
            return false;
        }

        /// <summary>
        /// Returns true at once if either permission is already granted; otherwise it requests per
        /// platform, re-checks when-in-use if the request fails, and can show the settings alert
        /// before returning false.
        /// </summary>
        public static async Task<bool> CheckLocationPermissionOrPromptUserToAllow(bool showGoToSettingsModal = true)
        {
            var hasPermission = await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(continueOnCapturedContext: false);
            if (!hasPermission) {
                hasPermission = await CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(continueOnCapturedContext: false);
            }

            if (hasPermission)
            {
                return true;
            }

            PermissionStatus result;
            // iOS_14 and Android_11 are major-version constants from PhoneVersionConstants.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= iOS_14)
            {
                // On iOS 14 we ask for "when in use" permission before "always" https://developer.apple.com/documentation/corelocation/requesting_authorization_for_location_services
                // See https://stackoverflow.com/questions/59231736/changing-permission-levels-com-apple-locationd-simple-speed-monitor-error-localized
                // NOTE: We can't request when in use and always permission as we need to upgrade with a modal from the user - Xamarin.Essentials will not let us do that
                // NOTE: We can't request when in use and background (only) permission as iOS gives up and marks the request as denied
                // Also, (even though we have "When In Use" set to "When in Background") iOS shows the "Use Always" modal instead of the "OK Change to Always" modal so we can't set it that way.
                // :'''-(
                // The request runs on the main thread and is awaited, so its error is not lost; the
                // status is then polled every 50 ms until it leaves Unknown.
                await MainThread.InvokeOnMainThreadAsync(() => Permissions.RequestAsync<Permissions.LocationAlways>()).ConfigureAwait(continueOnCapturedContext: false);
                while ((result = await Permissions.CheckStatusAsync<Permissions.LocationAlways>().ConfigureAwait(continueOnCapturedContext: false)) == PermissionStatus.Unknown)
                {
                    await Task.Delay(50);
                }
            }
            else if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= Android_11)
            {
                // https://developer.android.com/training/location/background
                // First 'ACCESS_COARSE_LOCATION' or 'ACCESS_FINE_LOCATION' then 'ACCESS_BACKGROUND_LOCATION' from API 29 (Android 10)
                result = await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                // On other platforms and older versions, Always is requested directly.
                result = await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(continueOnCapturedContext: false);
            }
            // A request that returns something other than Granted can still leave when-in-use
            // granted, so that is re-checked and counts as success.
            hasPermission = result == PermissionStatus.Granted;
            if (!hasPermission) {
                hasPermission = await CheckLocationWhenInUsePermissionSilently().ConfigureAwait(continueOnCapturedContext: false);
            }

            if (hasPermission)
            {
                return true;
            }

            if (showGoToSettingsModal)
            {
                await PromptUserToAllowPermission().ConfigureAwait(continueOnCapturedContext: false);
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a request or the final Always check ends granted; Cancel, a null
        /// MainPage or opening settings all give false.
        /// </summary>
        public static async Task<bool> PromptUserToAllowPermission(bool mustBeAlwaysPermissionType = false)
        {
            var hasPermissions = false;
            // hasPermissions is set inside these lambdas, and the outer await makes sure the
            // main-thread work finishes before it is returned.
            await MainThread.InvokeOnMainThreadAsync(async () => {
                var currentPage = Current.MainPage;
                if (currentPage == null)
                {
                    DebugHelpers.L("PromptUserToAllowPermission: MainPage was null");
                    return;
                }

                try
                {
                    // mustBeAlwaysPermissionType selects the message explaining the background
                    // alerts feature instead of the general settings message.
                    var changePermissionsNarrativeHeader = mustBeAlwaysPermissionType
                        ? "The Moneyspot app collects location data to enable the favourite location alerts feature even when the app is not in use."
                        : "To change your location permission, please change this in your settings.";
                    var useCurrentLocation = await currentPage.DisplayAlert("Use your location",
                                                                    changePermissionsNarrativeHeader,
                                                                    "Change Permissions",
                                                                    "Cancel").ConfigureAwait(continueOnCapturedContext: false);
                    if (!useCurrentLocation) { return; }

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        var result = PermissionStatus.Denied;
                        // From Android 11 the "when in use" grant has to come before
                        // requesting "always".
                        var needsWhenInUseFirst = Device.RuntimePlatform == Device.Android
                                                  && !(DeviceInfo.Version.Major < Android_11);
                        if (needsWhenInUseFirst)
                        {
                            needsWhenInUseFirst = !await App.CheckLocationWhenInUsePermissionSilently();
                        }

                        if (needsWhenInUseFirst)
                        {
                            // On Android from API 29, we get when in use then need to request to upgrade that to always permission https://developer.android.com/training/location/background
                            result = await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(continueOnCapturedContext: false);
                            // Always is requested only after when-in-use is granted.
                            if (result == PermissionStatus.Granted)
                            {
                                result = await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(continueOnCapturedContext: false);
                            }
                        }
                        else
                        {
                            result = await Permissions.RequestAsync<Permissions.LocationAlways>().ConfigureAwait(continueOnCapturedContext: false);
                        }

                        if (result != PermissionStatus.Granted)
                        {
                            // NOTE: Only goes to settings if the user said no - the Permissions.RequestAsync<Permissions.LocationAlways>() dialog doesn't appear if the user has previously said no and then goes to Settings
                            //       - this means that the "When in use" permission for Android < API 11 phones is not requested.
                            var disregardWarningAboutNotAsking = mustBeAlwaysPermissionType;
                            if (!disregardWarningAboutNotAsking)
                                disregardWarningAboutNotAsking = !await CheckLocationWhenInUsePermissionSilently();

                            if (disregardWarningAboutNotAsking)
                            {
                                if (await CheckLocationAlwaysUsePermissionSilently())
                                {
                                    hasPermissions = true;
                                }
                                else
                                {
                                    await MainThread.InvokeOnMainThreadAsync(AppInfo.ShowSettingsUI).ConfigureAwait(continueOnCapturedContext: false);
                                }
                            }
                        }
                        else
                        {
                            hasPermissions = true;
                        }
                    });
                } catch (Exception ex)
                {
                    DebugHelpers.L(ex, message: "PromptUserToAllowPermission failed to DisplayAlert or ShowSettingsUI");
                    // Rethrown after logging, so the failure reaches the caller through both
                    // InvokeOnMainThreadAsync awaits.
                    throw;
                }
            }).ConfigureAwait(continueOnCapturedContext: false);
            return hasPermissions;
        }

    }
}
