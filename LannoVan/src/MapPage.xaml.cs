/*
 * Runs the ATM map screen: the map with its location pins, a search box with autocomplete
 * suggestions, an ATM list header and a location detail frame. The constructor stores the two view
 * models, builds the XAML and then calls Initialize, which wires every map, search, list, compass,
 * locator and view-model event to handlers on this page. OnAppearing starts the location listener
 * when it can, and DoInitialSearch finds the user's position and hands it to SearchForAtms. Each
 * new search cancels the previous one through the shared CurrentAtmApiRequestCancelToken. The two
 * frame flags drive screen-reader visibility through UpdateFrameStates.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Forms;
using LannoVan.Api.Entities;
using LannoVan.Controls;
using LannoVan.Controls.Details;
using LannoVan.Extensions;
using LannoVan.Maps;
using LannoVan.Metrics;
using LannoVan.Utilities;
using LannoVan.ViewModels;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using GeolocationAccuracy = Plugin.Geolocator.Abstractions.GeolocationAccuracy;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;
using Pin = LannoVan.Maps.Pin;
using Position = Xamarin.Forms.Maps.Position;
using XamarinGeolocation = Xamarin.Essentials.Geolocation;
using XamarinLocation = Xamarin.Essentials.Location;

namespace LannoVan
{
    [XamlFilePath("MapPage.xaml")]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Source of the advanced search filters: its ViewModelUpdated event re-runs the last
        /// search, and its AdvancedSearch flag sets whether the filters-active label starts
        /// visible.
        /// </summary>
        private readonly AtmAdvancedSearchViewModel advancedSearchViewModel;
        private readonly AtmSettingsViewModel settingsViewModel;

        /// <summary>
        /// Bound as the ItemsSource of SearchSuggestions in Initialize, so any change to this
        /// observable collection shows up in the suggestion list without rebinding.
        /// </summary>
        private readonly ObservableCollection<string> autocompleteSuggestions = new ObservableCollection<string>();
        /// <summary>
        /// Animation lengths in milliseconds; movement downward is set shorter than movement
        /// upward.
        /// </summary>
        private readonly uint AnimationDurationDownwardMotion = 195;
        private readonly uint AnimationDurationUpwardMotion = 300;

        private readonly Easing AnimationEasingDown = Easing.CubicInOut;
        private readonly Easing AnimationEasingDownOffScreen = Easing.CubicIn;
        private readonly Easing AnimationEasingUpward = Easing.CubicOut;

        private LocationPinFactory locationPinFactory;

        /// <summary>
        /// Backing field; write it through LocationDetailFrameActive so that UpdateFrameStates
        /// runs.
        /// </summary>
        private bool locationDetailFrameActive;

        private Action locationDetailFrameDeferredAction;
        private LocationDetailOriginator locationDetailFrameOriginator;

        /// <summary>
        /// Starts at the page's construction time in milliseconds, found by dividing DateTime ticks
        /// by TicksPerMillisecond (10,000 ticks make 1 ms).
        /// </summary>
        private long lastHeadingUpdateMillisec = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        private bool atmListCanExpand;
        private bool atmListFrameActive;
        private AtmListSource atmListSource;
        private ILocationAutocompleter autocompleter;
        /// <summary>
        /// Backing field; assign through CurrentAtmApiRequestCancelToken so that the replaced
        /// source gets disposed.
        /// </summary>
        private CancellationTokenSource currentAtmApiRequestCancelToken;
        private bool firstLocationSearchTriggered = false;
        /// <summary>
        /// True until the first OnAppearing completes; it skips the silent permission check and
        /// causes FirstAppearanceAction to run only once.
        /// </summary>
        private bool isFirstAppearance = true;
        private Geocoder geoCoder;
        private bool isCurrentlySearching;

        // This is used to retrieve the ATM list text again in the event
        // of failure to lookup ATMs for a location.
        private bool lastGoodAtmListCanExpand;
        private string lastGoodAtmListHeaderText;
        private bool lastGoodAtmListSearchFiltersShown;
        private Position lastGoodRequestedPosition;
        /// <summary>
        /// Left at default(Position) until a search position is recorded; DoInitialSearch, the
        /// advanced search refresh and the search-area button logic all use that default to mean
        /// that no search has run yet.
        /// </summary>
        private Position lastRequestedPosition;
        private Position lastSearchedPosition;
        private string lastSearchedText;
        private Pin searchLocationPin;

        /// <summary>
        /// default(Position) means that no fix is known; AttemptToFindLocation returns this value
        /// straight away when it is set, and it narrows the autocomplete region.
        /// </summary>
        public Position userLastPosition;
        private ILocationImageResolver locationImageResolver;

        /// <summary>
        /// Commands for taps inside the location detail frame, built by
        /// CreateLocationDetailCommands during Initialize.
        /// </summary>
        private ICommand locationDetailHeadingTappedCommand;
        private CommandBase<LocationBase> locationDetailFavouriteTappedCommand;
        private CommandBase<LocationBase> locationDetailDirectionsTappedCommand;
        private CommandBase<LocationBase> locationDetailFeedbackTappedCommand;

        /// <summary>
        /// BindingContext is the page itself, so XAML bindings resolve against this page's own
        /// properties. InitializeComponent must come before Initialize, because Initialize uses the
        /// named XAML elements.
        /// </summary>
        public MapPage(AtmAdvancedSearchViewModel advancedSearchViewModel,
                       AtmSettingsViewModel settingsViewModel)
        {
            this.advancedSearchViewModel = advancedSearchViewModel;
            this.settingsViewModel = settingsViewModel;

            BindingContext = this;

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
            Initialize();
            // On iOS the content is kept inside the safe area, clear of the notch and the home
            // indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            if (HamburgerButton.Height < 0)
                // The button has no size until layout has happened, so the
                // screen announcement waits for its size to change.
                HamburgerButton.SizeChanged += HamburgerButton_SizeChanged;
            else
            {
                // When the button already has a size, the screen change is announced at once: a
                // screen-changed notification on iOS and a focus event on Android.
                iOSAccessibility.SendScreenChangedNotification(HamburgerButton);
                AndroidAccessibility.SendFocusEvent(HamburgerButton);
            }
        }

        public CustomMap Map
        {
            get
            {
                return MainMap;
            }
        }

        public App App
        {
            get
            {
                return App.Current;
            }
        }

        /// <summary>
        /// Reads the master page's flag; Initialize raises PropertyChanged for "IsPresented"
        /// whenever the master's IsPresentedChanged fires, so that bindings refresh.
        /// </summary>
        public bool IsPresented
        {
            get
            {
                return App.Current.MasterPage.IsPresented;
            }
        }

        /// <summary>
        /// The setter disposes the old source only when a different instance is assigned, and
        /// assigning the same one does nothing. Disposing does not cancel, so callers cancel the
        /// old token before replacing it, as DoInitialSearch does.
        /// </summary>
        private CancellationTokenSource CurrentAtmApiRequestCancelToken
        {
            get
            {
                return currentAtmApiRequestCancelToken;
            }

            set
            {
                if (currentAtmApiRequestCancelToken != value)
                {
                    currentAtmApiRequestCancelToken?.Dispose();
                    currentAtmApiRequestCancelToken = value;
                }
            }
        }

        /// <summary>
        /// Each write, even one with an unchanged value, re-runs UpdateFrameStates.
        /// </summary>
        private bool AtmListFrameActive
        {
            get
            {
                return atmListFrameActive;
            }

            set
            {
                atmListFrameActive = value;
                UpdateFrameStates();
            }
        }

        private bool LocationDetailFrameActive
        {
            get
            {
                return locationDetailFrameActive;
            }

            set
            {
                locationDetailFrameActive = value;
                UpdateFrameStates();
            }
        }

        /// <summary>
        /// Invoked once, from the first OnAppearing, after the attempt to start the location
        /// listener.
        /// </summary>
        public Action FirstAppearanceAction { get; set; }

        private void HamburgerButton_SizeChanged(object sender, EventArgs e)
        {
            // Unsubscribes first because SizeChanged fires on every resize; the announcement
            // should happen once.
            HamburgerButton.SizeChanged -= HamburgerButton_SizeChanged;

            // Hamburger button has size now
            iOSAccessibility.SendScreenChangedNotification(HamburgerButton);
            AndroidAccessibility.SendFocusEvent(HamburgerButton);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasNavigationBar(this, false);

            App.Current.MasterPage.IsGestureEnabled = true;

            // Subscribed on each appearance and removed in OnDisappearing, so the handler is
            // attached at most once while the page is visible.
            App.FavouriteLocations.CollectionChanged += FavouriteATMs_CollectionChanged;

            // The listener is only started when it is not already running; the map's tracking
            // state is left alone otherwise.
            if (!App.LocatorService.IsListening)
            {
                var isNowListening = false;
                // On first appearance the listener is started without a silent permission check;
                // on later appearances it is started only if permission is already granted, so
                // returning to the page never prompts. The check resumes on the UI thread, where
                // the map is changed below.
                if (
                    isFirstAppearance || await App.CheckLocationWhenInUsePermissionSilently())
                {
                    isNowListening = await App.StartLocationListener(false);
                }

                // If `isNowListening` is false then location services are not
                // active. The user is not prompted for permission here.
                if (!isNowListening)
                {
                    DebugHelpers.L("Location service could not start listening for location changes");
                }

                // Both follow the listener's result, so the map neither follows nor shows the user
                // when no location updates are arriving.
                MainMap.IsTrackingUser = isNowListening;
                MainMap.IsShowingUser = isNowListening;
            }

            if (isFirstAppearance)
            {
                // The flag is cleared before the action runs, so the action cannot run a second
                // time.
                isFirstAppearance = false;
                FirstAppearanceAction?.Invoke();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.FavouriteLocations.CollectionChanged -= FavouriteATMs_CollectionChanged;
        }

        private void FavouriteATMs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Pins mirror the favourites only while the list shows favourites; the database save
            // below runs whatever the list source is.
            if (atmListSource == AtmListSource.Favourites)
            {
                switch (e.Action)
                {
                case NotifyCollectionChangedAction.Add:
                    foreach (LocationBase item in e.NewItems)
                    {
                        MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(item));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (LocationBase atm in e.OldItems)
                    {
                        // Finds the pin whose Location is == to the removed favourite.
                        LocationPin pin = MainMap.LocationPins.FirstOrDefault(p => p.Location == atm);
                        MainMap.LocationPins.Remove(pin);
                    }
                    break;
                // A Reset carries no item lists, so the pins are rebuilt from the whole favourites
                // collection. Other actions leave the pins as they are.
                case NotifyCollectionChangedAction.Reset:
                    MainMap.LocationPins.Clear();

                    foreach (LocationBase atm in App.FavouriteLocations)
                    {
                        MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(atm));
                    }
                    break;
                }
            }

            // The save is started and not awaited, so the handler returns before the database
            // write finishes.
            App.FavouriteLocations.SaveChangesToDatabase(App.Database, e).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves the image resolver and the autocompleter factory from the XLabs Resolver, then
        /// attaches every handler the page relies on. It runs once, from the constructor, after
        /// InitializeComponent.
        /// </summary>
        private void Initialize()
        {
            locationImageResolver = Resolver.Resolve<ILocationImageResolver>();
            locationPinFactory = new LocationPinFactory(locationImageResolver);
            App.Current.MasterPage.IsPresentedChanged += (sender, e) => OnPropertyChanged("IsPresented");
            geoCoder = new Geocoder();

            var autocompleterFac = Resolver.Resolve<ILocationAutocompleterFactory>();
            autocompleter = autocompleterFac.Create();

            // The default autocomplete region is a 50-mile radius around a fixed centre. It is
            // narrowed to 5 miles around userLastPosition when that is known.
            MapSpan limitToRegion = MapSpan.FromCenterAndRadius(
                new Position(52.428563, -1.4579402), Distance.FromMiles(50));
            if (userLastPosition != default(Position))
                limitToRegion = MapSpan.FromCenterAndRadius(
                    userLastPosition, Distance.FromMiles(5));
            autocompleter.LimitToRegion = limitToRegion;
            autocompleter.OnSearchPredictionsReceived += Autocompleter_OnSearchPredictionsReceived;
            autocompleter.OnSearchPredictionsRequested += Autocompleter_OnSearchPredictionsRequested;

            MainMap.VerticalOptions = LayoutOptions.FillAndExpand;
            MainMap.HorizontalOptions = LayoutOptions.FillAndExpand;

            atmListCanExpand = false;

            ATMListDragHandle.IsVisible = false;
            ATMListHeaderSearchFiltersActiveLabel.IsVisible =
                advancedSearchViewModel.AdvancedSearch;

            // Position updates feed LocatorService_PositionChanged. Errors go to a handler that
            // does nothing.
            App.LocatorService.PositionChanged += LocatorService_PositionChanged;
            App.LocatorService.PositionError += (s, e) => { };

            SearchBox.SearchButtonPressed += SearchBox_SearchButtonPressed;
            SearchBox.TextChanged += SearchBox_TextChanged;
            SearchBox.Unfocused += SearchBox_Unfocused;
            SearchBox.Focused += SearchBox_Focused;

            SearchSuggestions.ItemsSource = autocompleteSuggestions;
            // Clearing the selection keeps rows from staying highlighted and lets the same
            // suggestion be tapped again; the actual work happens in ItemTapped.
            SearchSuggestions.ItemSelected += (s, e) => { SearchSuggestions.SelectedItem = null; };
            SearchSuggestions.ItemTapped += SearchSuggestions_ItemTapped;

            SearchBarFrame.IsClippedToBounds = true;

            MainMap.LocationPinClicked += LocationPinTapped;
            MainMap.Tapped += MainMap_Tapped;
            MainMap.IsEnabled = true;
            MainMap.PropertyChanged += MainMap_PropertyChanged;
            // Thickness takes left, top, right and bottom: 70 at the top and ATMListHeaderHeight
            // at the bottom keep map controls clear of the overlays at those edges.
            MainMap.MapPadding = new Thickness(8, 70, 8, ATMListHeaderHeight);

            var mapAreaTapGesture = new TapGestureRecognizer();
            // Any tap on the map area calls HideLocationDetailFrame.
            mapAreaTapGesture.Tapped += (s, e) => { HideLocationDetailFrame(); };
            MainMap.GestureRecognizers.Add(mapAreaTapGesture);

            Xamarin.Essentials.Compass.ReadingChanged += Compass_Changed;

            CreateLocationDetailCommands();

            RegisterBottomButtonsTranslateYListener();
            RegisterATMListGestureRecognizer();

            ATMList.ItemSelected += (s, e) => { ATMList.SelectedItem = null; };
            ATMList.ItemTapped += ATMList_ItemTapped;
            ATMList.PropertyChanged += (sender, e) =>
                DebugHelpers.L("atmlist propchange on {0}", e.PropertyName);

            App.StartCompassListener();

            // Any settings change at all, whatever the property, re-runs
            // UpdateUserLastPositionInViewModels.
            settingsViewModel.PropertyChanged += (s, e) => { UpdateUserLastPositionInViewModels(); };

            HamburgerButton.Clicked += HamburgerButton_Clicked;
            RegisterBottomButtonsTranslateYListener();

            advancedSearchViewModel.ViewModelUpdated += AdvancedSearchViewModel_ViewModelUpdated;
            advancedSearchViewModel.PropertyChanged += AdvancedSearchViewModel_PropertyChanged;

            UpdateSearchBarText();
            // Constructed only for its effect on ATMListHeader; the reference is discarded.
            var _ = new AccessibilityChildLabelConcatenator(ATMListHeader);
            iOSAccessibility.SetAccessibilityTraits(ATMListHeader,
                                                    iOSAccessibility.UIAccessibilityTraits.Button |
                                                    iOSAccessibility.UIAccessibilityTraits.Header);
        }

        /// <summary>
        /// Three steps, each a fallback for the one before: a known fix, then a fresh one-off
        /// request at medium accuracy, then a fix that may have arrived through the listener while
        /// waiting. Returns null when none of them produces a position.
        /// </summary>
        private async Task<Position?> AttemptToFindLocation()
        {
            if (userLastPosition != default(Position))
                return userLastPosition; // We have a Position because GPS is on.

            const Xamarin.Essentials.GeolocationAccuracy Accuracy =
                Xamarin.Essentials.GeolocationAccuracy.Medium;
            GeolocationRequest geolocationRequest = new GeolocationRequest(
                Accuracy, TimeSpan.FromSeconds(10));
            var positionFindingTask = XamarinGeolocation.GetLocationAsync(geolocationRequest);
            // WhenAny completes with whichever task finishes first. If the 10-second delay wins,
            // the location result is ignored and the method falls through to the final check.
            if (await Task.WhenAny(positionFindingTask,
                                   Task.Delay(10000)) == positionFindingTask)
            {
                // Don't wait more than 10 seconds for the GPS
                var position = positionFindingTask.GetAwaiter().GetResult();
                // GetResult cannot block here because the task has completed; it rethrows a
                // failure directly rather than wrapped. A null location falls through to the final
                // check.
                if (position != null) return position.ToXamarinMapsPosition();
            }

            if (userLastPosition != default(Position))
                return userLastPosition; // a position may have arrived in the meantime

            return null; // We don't have a Position (and don't know why).
        }

        /// <summary>
        /// Because of ConfigureAwait(false), the code after each await may run off the UI thread,
        /// so every UI change is posted with BeginInvokeOnMainThread.
        /// </summary>
        public async Task DoInitialSearch()
        {
            if (!await App.CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false))
                // the user has already chosen 'no' when asked for location permission,
                // so we cannot search based on their location.
                return;

            // The in-flight search is cancelled first; assigning the new source then disposes the
            // old one.
            CurrentAtmApiRequestCancelToken?.Cancel();
            CurrentAtmApiRequestCancelToken = new CancellationTokenSource();
            CancellationToken cancelToken = CurrentAtmApiRequestCancelToken.Token;

            // Prepares the header state to fall back to if the search fails: it cannot expand, the
            // filters label stays as it is now, and the text reads "Search for ATMs failed".
            lastGoodAtmListCanExpand = false;
            lastGoodAtmListSearchFiltersShown = ATMListHeaderSearchFiltersActiveLabel.IsVisible;
            lastGoodAtmListHeaderText = "Search for ATMs failed";

            Device.BeginInvokeOnMainThread(() =>
            {
                ATMListHeaderLoading.IsVisible = true;
                ATMListHeaderLabel.Text = "Finding your location";
            });

            var position = await AttemptToFindLocation().ConfigureAwait(false);

            if (lastRequestedPosition != default(Position) ||
                atmListSource != AtmListSource.Nearby)
                // Don't look for nearby ATMs if another type
                // of search has designs to take over
                return;

            // the user hasn't manually changed their search in the meantime, so proceed with the initial search. 
            if (cancelToken.IsCancellationRequested)
                // the user has requested a new search while we were trying to get their location.
                return;

            // No position from any source, so the spinner stops and the header reports the
            // failure; no search is made.
            if (position == null)
                Device.BeginInvokeOnMainThread(() =>
                {
                    ATMListHeaderLabel.Text = "Could not find your location";
                    ATMListHeaderLoading.IsVisible = false;
                });
            else
            {
                // zoom is true and recentre false, so the results are zoomed to without moving the
                // map off the user's position.
                await SearchForAtms(position: position,
                                    searchedText: null,
                                    searchingFor: "Searching for ATMs around your location",
                                    zoom: true,
                                    recentre: false,
                                    cancelToken: cancelToken).ConfigureAwait(false);

                // The search resumed off the UI thread, so the map is changed back on it.
                Device.BeginInvokeOnMainThread(() => MainMap.IsShowingUser = true);
            }
        }

        /// <summary>
        /// The detail frame takes precedence. While it is active, the list header is hidden from
        /// screen readers on both platforms and cannot take focus. Otherwise the header is exposed
        /// and focusable, whether the list frame is active or not. The detail frame's visibility is
        /// set only for iOS.
        /// </summary>
        private void UpdateFrameStates()
        {
            if (locationDetailFrameActive)
            {
                iOSAccessibility.SetAccessibilityElementsHidden(ATMListHeader, true);
                AndroidAccessibility.SetImportantForAccessibility(ATMListHeader,
                                                                  ImportantForAccessibility.NoHideDescendants);
                AndroidAccessibility.SetFocusable(ATMListHeader, false);

                iOSAccessibility.SetAccessibilityElementsHidden(LocationDetailFrame, false);
            }
            else if (atmListFrameActive)
            {
                iOSAccessibility.SetAccessibilityElementsHidden(ATMListHeader, false);
                AndroidAccessibility.SetImportantForAccessibility(ATMListHeader,
                                                                  ImportantForAccessibility.Yes);
                AndroidAccessibility.SetFocusable(ATMListHeader, true);

                iOSAccessibility.SetAccessibilityElementsHidden(LocationDetailFrame, true);
            }
            else
            {
                iOSAccessibility.SetAccessibilityElementsHidden(ATMListHeader, false);
                AndroidAccessibility.SetImportantForAccessibility(ATMListHeader,
                                                                  ImportantForAccessibility.Yes);
                AndroidAccessibility.SetFocusable(ATMListHeader, true);

                iOSAccessibility.SetAccessibilityElementsHidden(LocationDetailFrame, true);
            }
        }

        // This event is fired when one of the advanced search properties was changed.
        private async void AdvancedSearchViewModel_ViewModelUpdated(object sender, EventArgs e)
        {
            // "Pause" until the user has completed an initial search
            if (lastRequestedPosition == default(Position) ||
                atmListSource == AtmListSource.Favourites) return;

            // The handler is async void, so this catch keeps failures from the announcements or
            // the search from escaping to the context that raised the event; they are logged.
            try
            {
                AndroidAccessibility.SendAnnouncementEvent(ATMList,
                                                           "Refreshing search results");
                iOSAccessibility.SendAnnouncement("Refreshing search results",
                                                  iOSAccessibility
                                                      .ReasonableDelayMilliseconds);

                // Repeats the last requested position with the new filters. The map is recentred
                // only when it is not following the user, so tracking is not interrupted.
                await SearchForAtms(position: lastRequestedPosition,
                                    searchedText: null,
                                    searchingFor: "Refreshing",
                                    zoom: true,
                                    recentre: !MainMap.IsTrackingUser);
            }
            catch (Exception ex)
            {
                DebugHelpers.L("Error with advanced search accessibility: " + ex.Message);
            }
        }

        private void AdvancedSearchViewModel_PropertyChanged(object sender,
                                                             PropertyChangedEventArgs e)
        {
            // Only a change to IncludePostOffices refreshes the search bar text; other properties
            // are ignored.
            if (e.PropertyName == "IncludePostOffices")
                UpdateSearchBarText();
        }

        private void UpdateSearchBarText()
        {
            SearchMapViewButton.Text = "Search area for access to cash";
            // On Android the content description is set to the same text, so TalkBack reads the
            // label.
            AndroidAccessibility.SetContentDescription(SearchMapViewButton,
                                                       SearchMapViewButton.Text);
            SearchBox.Placeholder = "Town, Postcode or ATM ID";
        }

        private void HamburgerButton_Clicked(object sender, EventArgs e)
        {
            // Sends the ShowSidebarName message through MessagingCenter, with this page as the
            // sender.
            MessagingCenter.Send<Page>(this, MasterPage.ShowSidebarName);
        }

        private void MainMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CustomMap.IsTrackingUserProperty.PropertyName)
            {
                // The location button's icon follows the tracking state; when a fix is known, the
                // autocomplete region also narrows to 5 miles around the user.
                var resource = MainMap.IsTrackingUser
                                   ? "UserLocationActive.png"
                                   : "UserLocationInactive.png";
                UserLocationButton.Source = ImageSource.FromFile(resource);

                if (userLastPosition != default(Position))
                {
                    var limitToRegion = MapSpan.FromCenterAndRadius(
                        userLastPosition, Distance.FromMiles(5));
                    autocompleter.LimitToRegion = limitToRegion;
                }
            }

            if (e.PropertyName == "VisibleRegion" && MainMap.VisibleRegion != null)
            {
                // Determines whether the 'Search this area' button should be shown
                // depending on the zoom level of the map
                var btnShow = true;

                if (lastRequestedPosition != default(Position))
                {
                    // calculate worst case average distance to ATMs
                    var averageAtmDistance = MainMap.LocationPins.Count <= 0
                                                 ? double.MaxValue
                                                 : MainMap.LocationPins.Max(pin =>
                                                                                pin.Position
                                                                                   .DistanceFrom(
                                                                                        lastRequestedPosition)
                                                                                   .Meters);

                    if (MainMap.VisibleRegion.Center.DistanceFrom(lastRequestedPosition)
                               .Meters < averageAtmDistance)
                        btnShow = false;
                }

                // Fades out over 200 ms, then clears IsVisible on the main thread so the hidden
                // frame no longer takes taps.
                if (!btnShow && SearchMapViewFrame.IsVisible)
                    Task.Run(async () =>
                    {
                        await SearchMapViewFrame.FadeTo(0, 200);
                        Device.BeginInvokeOnMainThread(() =>
                                                           SearchMapViewFrame.IsVisible =
                                                               false);
                    });
                else if (btnShow && !SearchMapViewFrame.IsVisible)
                {
                    // Opacity is set to 0 before the frame becomes visible, so it fades in over
                    // 800 ms instead of appearing at full strength; the shadow is turned on only
                    // on iOS.
                    SearchMapViewFrame.Opacity = 0;
                    SearchMapViewFrame.IsVisible = true;
                    if (Device.RuntimePlatform == Device.iOS)
                        SearchMapViewFrame.HasShadow = true;
                    SearchMapViewFrame.FadeTo(1, 800);
                }

                // Once the region changes, the autocomplete region is centred 5 miles around the
                // visible map centre, replacing any region set from the user's position.
                var limitToRegion = MapSpan.FromCenterAndRadius(
                    MainMap.VisibleRegion.Center, Distance.FromMiles(5));
                autocompleter.LimitToRegion = limitToRegion;
            }
        }

        /// <summary>
        /// Records the tap as a metrics event, then searches around the visible map centre, zooming
        /// and recentring onto the results.
        /// </summary>
        public async void OnSearchMapViewButtonClicked(object sender, EventArgs args)
        {
            Events.SearchForAtmsHereButton_Tapped.Track();

            await SearchForAtms(position: MainMap.VisibleRegion.Center,
                                searchedText: null,
                                searchingFor: "Searching",
                                zoom: true,
                                recentre: true);
        }
    }
}
