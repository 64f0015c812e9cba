/*
 * Runs a map page that finds the user, searches for ATMs around a position, and shows the results
 * as map pins, a slide-up list and a location detail frame, with a search box that feeds
 * autocomplete suggestions. The constructor calls Initialize once, and Initialize wires controls,
 * services and view models for the page's lifetime. OnAppearing and OnDisappearing attach and
 * detach the favourites and user-location handlers on each visit. Searches share one
 * CancellationTokenSource that is cancelled and replaced per search, so a stale search can see it
 * was superseded. The atmListSource field and the two frame flags decide how favourites changes
 * reach the pins and which frame screen readers see.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Essentials = Xamarin.Essentials;

using FFImageLoading.Forms;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Maps;
using LannoVan.Core.Helpers;
using LannoVan.Core.Extensions;
using LannoVan.Core.ViewModels;
using Newtonsoft.Json;
using LannoVan.Core.Api;
using LannoVan.Core.Controls.Details;
using System.ComponentModel;
using LannoVan.Core.Controls;
using System.Windows.Input;
using LannoVan.Core.Utilities;

namespace LannoVan.Core
{
	public partial class MapPage : ContentPage
	{
		private readonly AtmAdvancedSearchViewModel advancedSearchViewModel;
		private readonly AtmSettingsViewModel settingsViewModel;
		/// <summary>
		/// Animation lengths in milliseconds, the unit Xamarin.Forms animations take; downward
		/// motion runs shorter than upward.
		/// </summary>
		private readonly uint AnimationDurationDownwardMotion = 195;
		private readonly uint AnimationDurationUpwardMotion = 300;
		private readonly Easing AnimationEasingDown = Easing.CubicInOut;
		private readonly Easing AnimationEasingDownOffScreen = Easing.CubicIn;
		private readonly Easing AnimationEasingUpward = Easing.CubicOut;
		private LocationPinFactory locationPinFactory;
		private bool locationDetailFrameActive;
		private Action locationDetailFrameDeferredAction;
		private LocationDetailOriginator locationDetailFrameOriginator = LocationDetailOriginator.None;
		/// <summary>
		/// Which set of locations the list and pins show; Favourites makes favourites changes edit
		/// pins directly, and anything but None stops DoInitialSearch from overriding it.
		/// </summary>
		private AtmListSource atmListSource = AtmListSource.None;
		private bool atmListCanExpand;
		private bool atmListFrameActive;
		private bool firstLocationSearchTriggered = false;
		private ILocationAutocompleter autocompleter;
		/// <summary>
		/// Backing field only; assign through CurrentAtmApiRequestCancelToken so the previous
		/// source is disposed.
		/// </summary>
		private CancellationTokenSource currentAtmApiRequestCancelToken;
		private Geocoder geoCoder;
		private readonly ObservableCollection<string> autocompleteSuggestions = new ObservableCollection<string>();
		private bool isCurrentlySearching;
		private bool lastGoodAtmListCanExpand;
		private string lastGoodAtmListHeaderText;
		private bool lastGoodAtmListSearchFiltersShown;
		private string lastSearchedText;
		private Position lastGoodRequestedPosition;
		/// <summary>
		/// default(Position) means no search has been requested yet; DoInitialSearch and the
		/// advanced search refresh both test for it.
		/// </summary>
		private Position lastRequestedPosition = default(Position);
		private Position lastSearchedPosition = default(Position);
		/// <summary>
		/// default(Position) means unknown; AttemptToFindLocation returns this value before asking
		/// the device.
		/// </summary>
		public Position userLastPosition = default(Position);
		private Pin searchLocationPin;
		private ILocationImageResolver locationImageResolver;
		/// <summary>
		/// Current time in milliseconds, from ticks divided by TicksPerMillisecond, taken when the
		/// page is built.
		/// </summary>
		private long lastHeadingUpdateMillisec = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		private ICommand locationDetailHeadingTappedCommand;
		private CommandBase<LocationBase> locationDetailFavouriteTappedCommand;
		private CommandBase<LocationBase> locationDetailDirectionsTappedCommand;
		private CommandBase<LocationBase> locationDetailFeedbackTappedCommand;

		public CustomMap Map { get { return this.MainMap; } }
		public App App { get { return App.Current; } }
		public bool IsPresented { get { return App.Current.MasterPage.IsPresented; } }

		public MapPage(
			AtmAdvancedSearchViewModel advancedSearchViewModel,
			AtmSettingsViewModel settingsViewModel)
		{
			this.advancedSearchViewModel = advancedSearchViewModel;
			this.settingsViewModel = settingsViewModel;

			// The page is its own binding context, so XAML can bind to properties such as
			// IsPresented.
			this.BindingContext = this;

			NavigationPage.SetHasNavigationBar(this, false);

			InitializeComponent();

			Initialize();

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			// Size will initially have some negative value; set to real value once determined.
			if (HamburgerButton.Height < 0)
			{
				HamburgerButton.SizeChanged += HamburgerButton_SizeChanged;
			} else
			{
				// Already laid out, so the hamburger button can take screen reader focus now.
				iOSAccessibility.SendScreenChangedNotification(HamburgerButton, -1);
				AndroidAccessibility.SendFocusEvent(HamburgerButton);
			}
		}

		/// <summary>
		/// Wraps the shared cancellation source so replacing it disposes the old one.
		/// </summary>
		private CancellationTokenSource CurrentAtmApiRequestCancelToken
		{
			get
			{
				return currentAtmApiRequestCancelToken;
			}
			set
			{
				// Re-assigning the same instance must not dispose the source that is still in use.
				if (currentAtmApiRequestCancelToken == value) return;
				currentAtmApiRequestCancelToken?.Dispose();
				currentAtmApiRequestCancelToken = value;
			}
		}

		/// <summary>
		/// The setter runs UpdateFrameStates even when the value is unchanged; writing the backing
		/// field directly would skip the accessibility update.
		/// </summary>
		bool AtmListFrameActive
		{
			get => atmListFrameActive;
			set
			{
				atmListFrameActive = value;
				UpdateFrameStates();
			}
		}

		bool LocationDetailFrameActive
		{
			get => locationDetailFrameActive;
			set
			{
				locationDetailFrameActive = value;
				UpdateFrameStates();
			}
		}

		public Action FirstAppearanceAction { get; set; }

		/// <summary>
		/// Unsubscribes itself, so focus is sent only on the first real size change.
		/// </summary>
		private void HamburgerButton_SizeChanged(object sender, EventArgs e)
		{
			HamburgerButton.SizeChanged -= HamburgerButton_SizeChanged;
			iOSAccessibility.SendScreenChangedNotification(HamburgerButton, -1);
			AndroidAccessibility.SendFocusEvent(HamburgerButton);
		}

		private bool isFirstAppearance = true;

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			NavigationPage.SetHasNavigationBar(this, false);
			App.Current.MasterPage.IsGestureEnabled = true;

			// Added on every appearance and removed on every disappearance.
			App.FavouriteLocations.CollectionChanged += FavouriteLocations_CollectionChanged;

			if (!App.LocatorService.IsListening)
			{
				bool isNowListening = false;

				// On first appearance the listener is started unconditionally; later visits start
				// it only if permission is already granted, checked without prompting.
				if (isFirstAppearance || await App.CheckLocationWhenInUsePermissionSilently())
				{
					isNowListening = await this.App.StartLocationListener(false);
				}

				if (!isNowListening)
				{
					DebugHelpers.L("Location service could not start listening for location changes");
				}

				// Showing and tracking the user both follow whether listening actually started.
				MainMap.IsShowingUser = MainMap.IsTrackingUser = isNowListening;
			}

			// Added on every appearance and removed on every disappearance.
			UserLocationButton.Clicked += UserLocationButton_Clicked;

			// FirstAppearanceAction runs once, after the listeners above are in place.
			if (isFirstAppearance)
			{
				isFirstAppearance = false;
				FirstAppearanceAction?.Invoke();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			App.FavouriteLocations.CollectionChanged -= FavouriteLocations_CollectionChanged;
			UserLocationButton.Clicked -= UserLocationButton_Clicked;
		}

		/// <summary>
		/// Event handlers must return void, so this adapter awaits the Task-returning method.
		/// </summary>
		private async void FavouriteLocations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
			await FavouriteATMs_CollectionChanged(sender, e).ConfigureAwait(false);

		private async void UserLocationButton_Clicked(object sender, EventArgs e) =>
			await OnUserLocationButtonClicked(sender, e).ConfigureAwait(false);

		/// <summary>
		/// While the list shows favourites, Add, Remove and Reset are mirrored into the map pins,
		/// and other actions leave the pins alone. Whatever the source, the change is then saved to
		/// the database.
		/// </summary>
		private async Task FavouriteATMs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (atmListSource == AtmListSource.Favourites)
			{
				switch (e.Action)
				{
					case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
						foreach (LocationBase atm in e.NewItems)
						{
							MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(atm));
						}
						break;
					case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
						foreach (LocationBase atm in e.OldItems)
						{
							var pin = MainMap.LocationPins.FirstOrDefault(p => p.Location == atm);
							MainMap.LocationPins.Remove(pin);
						}
						break;
					case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
						MainMap.LocationPins.Clear();

						// Reset carries no item lists, so the pins are rebuilt from the whole
						// favourites collection.
						foreach (var atm in App.FavouriteLocations)
						{
							MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(atm));
						}
						break;
				}
			}
			await App.FavouriteLocations.SaveChangesToDatabase(App.Database, e).ConfigureAwait(false);
		}

		/// <summary>
		/// One-time wiring called from the constructor after InitializeComponent, so the named XAML
		/// controls already exist.
		/// </summary>
		private void Initialize()
		{
			locationImageResolver = DependencyService.Get<ILocationImageResolver>();
			locationPinFactory = new LocationPinFactory(locationImageResolver);

			App.Current.MasterPage.IsPresentedChanged += (sender, e) => OnPropertyChanged("IsPresented");

			geoCoder = new Geocoder();

			var autocompleterFactory = DependencyService.Get<ILocationAutocompleterFactory>();
			autocompleter = autocompleterFactory.Create();

			// With no known user position, autocomplete is limited to a fixed 50-mile area; a
			// known position narrows it to 5 miles.
			var localPosition = new Position(52.428563, -1.4579402);
			var mapSpan = MapSpan.FromCenterAndRadius(localPosition, Distance.FromMiles(50));
			if (userLastPosition != default(Position))
			{
				mapSpan = MapSpan.FromCenterAndRadius(userLastPosition, Distance.FromMiles(5));
			}
			autocompleter.LimitToRegion = mapSpan;
			autocompleter.OnSearchPredictionsReceived += Autocompleter_OnSearchPredictionsReceived;
			autocompleter.OnSearchPredictionsRequested += Autocompleter_OnSearchPredictionsRequested;

			MainMap.VerticalOptions = LayoutOptions.FillAndExpand;
			MainMap.HorizontalOptions = LayoutOptions.FillAndExpand;

			atmListCanExpand = false;
			ATMListDragHandle.IsVisible = false;
			ATMListHeaderSearchFiltersActiveLabel.IsVisible = advancedSearchViewModel.AdvancedSearch;

			// Subscribed for the page's lifetime, unlike the handlers added in OnAppearing.
			App.LocatorService.PositionChanged += async (s, e) =>
			{
				await LocatorService_PositionChanged(s, e).ConfigureAwait(false);
			};

			App.LocatorService.PositionError += (s, e) =>
			{
			};

			SearchBox.SearchButtonPressed += async (s, e) =>
			{
				await SearchBox_SearchButtonPressed(s, e).ConfigureAwait(false);
			};

			SearchBox.TextChanged += SearchBox_TextChanged;

			SearchBox.Unfocused += SearchBox_Unfocused;

			SearchBox.Focused += async (s, e) => await SearchBox_Focused(s, e).ConfigureAwait(false);

			SearchSuggestions.ItemsSource = autocompleteSuggestions;
			// Clearing the selection keeps rows from staying highlighted and lets the same row be
			// tapped again.
			SearchSuggestions.ItemSelected += (s, e) => SearchSuggestions.SelectedItem = null;
			SearchSuggestions.ItemTapped += SearchSuggestions_ItemTapped;

			SearchBarFrame.IsClippedToBounds = true;

			MainMap.LocationPinClicked += LocationPinTapped;
			MainMap.Tapped += MainMap_Tapped;

			MainMap.IsEnabled = true;

			MainMap.PropertyChanged += MainMap_PropertyChanged;

			// Bottom padding equals ATMListHeaderHeight, so map content isn't hidden under the
			// collapsed list header.
			MainMap.MapPadding = new Thickness(8, 70, 8, ATMListHeaderHeight);

			var mapAreaTapGesture = new TapGestureRecognizer();
			// Tapping the map anywhere closes the location detail frame.
			mapAreaTapGesture.Tapped += (s, e) => HideLocationDetailFrame();
			MainMap.GestureRecognizers.Add(mapAreaTapGesture);

			Essentials.Compass.ReadingChanged += Compass_Changed;

			CreateLocationDetailCommands();
			RegisterBottomButtonsTranslateYListener();
			RegisterATMListGestureRecognizer();

			ATMList.ItemSelected += (s, e) => { ATMList.SelectedItem = null; };
			ATMList.ItemTapped += ATMList_ItemTapped;
			ATMList.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
			{
				DebugHelpers.L("atmlist propchange on {0}", e.PropertyName);
			};

			this.App.StartCompassListener();

			// Any settings property change pushes the user position into the view models.
			settingsViewModel.PropertyChanged += (s, e) =>
			{
				UpdateUserLastPositionInViewModels();
			};

			HamburgerButton.Clicked += HamburgerButton_Clicked;

			RegisterBottomButtonsTranslateYListener();

			advancedSearchViewModel.ViewModelUpdated += async (s, e) => await AdvancedSearchViewModel_ViewModelUpdated(s, e).ConfigureAwait(false);
			advancedSearchViewModel.PropertyChanged += AdvancedSearchViewModel_PropertyChanged;

			UpdateSearchBarText();

			this.ATMList.EnableComputedSelectionChangedEvents();

			// Created only for its effect on the header; the instance is not kept.
			new AccessibilityChildLabelConcatenator(ATMListHeader);

			iOSAccessibility.SetAccessibilityTraits(ATMListHeader,
				iOSAccessibility.UIAccessibilityTraits.Button | iOSAccessibility.UIAccessibilityTraits.Header);
		}

		/// <summary>
		/// Returns the known user position first; otherwise asks for a medium-accuracy fix with a
		/// 10-second timeout, raced against a 10000 ms delay. If the delay wins or no fix comes
		/// back, it falls back to userLastPosition or null. A disabled location feature is logged
		/// and treated as no fix, and any other error is logged and rethrown wrapped.
		/// </summary>
		private async Task<Position?> AttemptToFindLocation()
		{
			if (userLastPosition != default(Position))
			{
				return userLastPosition;
			}

			try
			{
				var req = new Essentials.GeolocationRequest(Essentials.GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
				var positionFindingTask = Essentials.Geolocation.GetLocationAsync(req);
				// The request times out at 10 seconds, and the delay caps the wait at 10 seconds
				// even if the platform ignores that timeout.
				var wasSuccess = (await Task.WhenAny(positionFindingTask, Task.Delay(10000)).ConfigureAwait(false)) == positionFindingTask;

				if (wasSuccess && (await positionFindingTask != null))
				{
					return (await positionFindingTask).ToXamarinMapsPosition();
				}
			} catch (Essentials.FeatureNotEnabledException fneEx)
			{
				string exMessage = "AttemptToFindLocation : Finding user location not enabled";
				DebugHelpers.L(fneEx, 0, exMessage);
			} catch (Exception e)
			{
				var exMessage = $"AttemptToFindLocation : Error occured while attempting to find user location.";
				DebugHelpers.L(e, 0, exMessage);
				throw new Exception(exMessage, e);
			}
			// Checked again in case the position became known while the request was pending.
			if (userLastPosition != default(Position))
			{
				return userLastPosition;
			}

			return null;
		}

		/// <summary>
		/// Locates the user and searches around them, but only if location permission is already
		/// granted; otherwise it returns without changing the header.
		/// </summary>
		public async Task DoInitialSearch()
		{
			var hasPermission = await App.CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false);

			if (!hasPermission)
			{
				return;
			}

			// Cancel before replacing, so an earlier search holding the old token sees
			// cancellation before its source is disposed.
			this.CurrentAtmApiRequestCancelToken?.Cancel();
			this.CurrentAtmApiRequestCancelToken = new CancellationTokenSource();
			var token = CurrentAtmApiRequestCancelToken.Token;

			// Seeds the lastGood header values with a failure message and the current filter-label
			// visibility before the search starts.
			lastGoodAtmListCanExpand = false;
			lastGoodAtmListSearchFiltersShown = ATMListHeaderSearchFiltersActiveLabel.IsVisible;
			lastGoodAtmListHeaderText = $"Search for ATMs failed";

			await Essentials.MainThread.InvokeOnMainThreadAsync(() =>
			{
				ATMListHeaderLoading.IsVisible = true;
				ATMListHeaderLabel.Text = "Finding your location";
			}).ConfigureAwait(false);

			var position = await AttemptToFindLocation().ConfigureAwait(false);

			// If the user started a search or picked a list while the location was being found,
			// the automatic search gives way.
			if (lastRequestedPosition != default(Position) || atmListSource != AtmListSource.None)
			{
				return;
			}

			// A newer search replaced the token and cancelled this one.
			if (token.IsCancellationRequested) return;

			if (position == null)
			{
				await Essentials.MainThread.InvokeOnMainThreadAsync(() =>
				{
					ATMListHeaderLabel.Text = "Could not find your location";
					ATMListHeaderLoading.IsVisible = false;
				}).ConfigureAwait(false);
				return;
			}

			// No search pin here, because the user's own location marker is shown.
			await SearchForAtms(
				position,
				null,
				"Searching for ATMs around your location",
				centerOnSearchPosition: true,
				plotSearchPositionPin: false,
				cancellationToken: token).ConfigureAwait(false);

			// The search awaited with ConfigureAwait(false), so this goes back to the main thread.
			await Essentials.MainThread.InvokeOnMainThreadAsync(() => MainMap.IsShowingUser = true).ConfigureAwait(false);
		}

		/// <summary>
		/// The detail frame takes precedence: while it is active the list header is hidden from
		/// screen readers on both platforms and the frame exposed. Otherwise the header is exposed
		/// and the frame hidden, whether or not the list is active.
		/// </summary>
		private void UpdateFrameStates()
		{
			if (locationDetailFrameActive)
			{
				iOSAccessibility.SetAccessibilityElementsHidden(ATMListHeader, true);
				AndroidAccessibility.SetImportantForAccessibility(ATMListHeader, ImportantForAccessibility.NoHideDescendants);
				AndroidAccessibility.SetFocusable(ATMListHeader, false);

				iOSAccessibility.SetAccessibilityElementsHidden(LocationDetailFrame, false);
			}
			else if (atmListFrameActive)
			{
				iOSAccessibility.SetAccessibilityElementsHidden(ATMListHeader, false);
				AndroidAccessibility.SetImportantForAccessibility(ATMListHeader, ImportantForAccessibility.Yes);
				AndroidAccessibility.SetFocusable(ATMListHeader, true);

				iOSAccessibility.SetAccessibilityElementsHidden(LocationDetailFrame, true);
			}
			else
			{
				iOSAccessibility.SetAccessibilityElementsHidden(ATMListHeader, false);
				AndroidAccessibility.SetImportantForAccessibility(ATMListHeader, ImportantForAccessibility.Yes);
				AndroidAccessibility.SetFocusable(ATMListHeader, true);

				iOSAccessibility.SetAccessibilityElementsHidden(LocationDetailFrame, true);
			}
		}

		private async Task AdvancedSearchViewModel_ViewModelUpdated(object sender, EventArgs e)
		{
			// Kind of a strange situation; if user has not fired search, but selects favourites, then search auto-fires.
			// Relying on lastRequestedPosition != null to avoid this.
			if (lastRequestedPosition == default(Position) || atmListSource == AtmListSource.Favourites)
			{
				// With favourites shown, the filter change is answered through the user-location
				// button path instead of a search refresh.
				if (atmListSource == AtmListSource.Favourites)
				{
					await OnUserLocationButtonClicked(sender, e).ConfigureAwait(false);
				}

				return;
			}

			// catch unexpected exceptions
			try
			{
				AndroidAccessibility.SendAnnouncementEvent(ATMList, "Refreshing search results");
				iOSAccessibility.SendAnnouncement("Refreshing search results", iOSAccessibility.ReasonableDelayMilliseconds);

				// Repeats the last search with the new filters; the search pin is plotted only
				// when the map is not following the user.
				await SearchForAtms(
					lastRequestedPosition,
					null,
					"Refreshing",
					centerOnSearchPosition: true,
					plotSearchPositionPin: !MainMap.IsTrackingUser
				).ConfigureAwait(false);
			} catch (Exception ex)
			{
				DebugHelpers.L("Error with advanced search accessibility: " + ex.Message);
			}
		}

		private void AdvancedSearchViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only IncludePostOffices triggers a refresh, though the texts set are the same either
			// way.
			if (e.PropertyName == nameof(advancedSearchViewModel.IncludePostOffices))
			{
				UpdateSearchBarText();
			}
		}

		private void UpdateSearchBarText()
		{
			SearchMapViewButton.Text = "Search area for access to cash";
			AndroidAccessibility.SetContentDescription(SearchMapViewButton, SearchMapViewButton.Text);

			SearchBox.Placeholder = "Town, Postcode or ATM ID";
		}

		private void HamburgerButton_Clicked(object sender, EventArgs e)
		{
			// Opens the sidebar by message rather than a direct call to the master page.
			MessagingCenter.Send<Page>(this, MasterPage.ShowSidebarName);
		}
	}
}
