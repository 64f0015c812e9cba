/*
 * Handles user input and device events for the map page: map property changes, pin and list taps,
 * drags on the results list, compass and GPS updates, and the search box with its autocomplete
 * suggestions. Two bottom sheets, the results list frame and the location detail frame, slide by
 * TranslationY. Shared flags (LocationDetailFrameActive, AtmListFrameActive, atmListCanExpand)
 * coordinate them: showing details blocks list expansion and fades the list out, and hiding
 * details re-enables it. ShowLocationDetails stores a deferred map move that
 * LocationDetailFrame_SizeChanged runs after it sets the map's bottom padding. Searches go through
 * SearchForAtms, and UI changes are marshalled through MainThread because many handlers resume off
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using LannoVan.Core.Api;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Controls;
using LannoVan.Core.Extensions;
using LannoVan.Core.Helpers;
using LannoVan.Core.Maps;
using LannoVan.Core.Metrics;
using LannoVan.Core.ViewModels;
using LannoVan.Core.ViewModels.Details;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.Maps.Position;
namespace LannoVan.Core
{
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Reacts to two map properties: the user-tracking flag swaps the location button icon, and
        /// a new visible region decides whether "Search this area" should appear. Both cases also
        /// narrow the autocompleter to a 5 mile radius.
        /// </summary>
        private void MainMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CustomMap.IsTrackingUserProperty.PropertyName)
            {
                string imagePath = MainMap.IsTrackingUser ? "UserLocationActive.png" : "UserLocationInactive.png";
                UserLocationButton.Source = ImageSource.FromFile(imagePath);

                // The autocompleter is only re-centred on the user once a real fix exists, because
                // a default Position would bias suggestions toward coordinates 0,0.
                if (userLastPosition != default(Position))
                {
                    autocompleter.LimitToRegion = MapSpan.FromCenterAndRadius(userLastPosition, Distance.FromMiles(5));
                }
            }
            if (e.PropertyName == "VisibleRegion")
            {
				if (MainMap.VisibleRegion != null)
				{
					// Determine if we should show the 'Search this area' button
					var shouldShow = true;
					// With no previous search position the button always shows. Otherwise it hides
					// while the view centre is nearer the last search than the farthest returned
					// pin. For example, if the farthest pin is 2000 m from the last search,
					// panning 1500 m away hides the button and panning 2500 m away shows it. With
					// no pins the limit is double.MaxValue, so the button stays hidden.
					if (lastRequestedPosition != default(Position))
					{
						var farthestPinDistance = MainMap.LocationPins.Count > 0 ? MainMap.LocationPins.Max(pin => pin.Position.DistanceFrom(lastRequestedPosition).Meters) : double.MaxValue;
						if (MainMap.VisibleRegion.Center.DistanceFrom(lastRequestedPosition).Meters < farthestPinDistance)
						{
							shouldShow = false;
						}
					}

					// Only visibility transitions animate, so repeated region changes in the same
					// state do nothing and don't restart fades.
					if (!shouldShow && SearchMapViewFrame.IsVisible)
					{
						Task.Run(async () =>
						{
							await SearchMapViewFrame.FadeTo(0, 200);
							// Hide this once the animation completes
							await MainThread.InvokeOnMainThreadAsync(() => (SearchMapViewFrame.IsVisible = false)).ConfigureAwait(false);
						});
					}
					else if (shouldShow && !SearchMapViewFrame.IsVisible)
					{
						// Opacity is zeroed before the frame becomes visible, so it doesn't flash
						// at full opacity before fading in.
						SearchMapViewFrame.Opacity = 0;
						SearchMapViewFrame.IsVisible = true;
						if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
						{
							SearchMapViewFrame.HasShadow = true; // HasShadow doesn't play nice with FadeTo on Android
						}
						SearchMapViewFrame.FadeTo(1, 800);
					}

					// Track what the user is viewing
					autocompleter.LimitToRegion = MapSpan.FromCenterAndRadius(MainMap.VisibleRegion.Center, Distance.FromMiles(5));
				}
            }
        }

        /// <summary>
        /// Searches around the current centre of the visible map, which is the point that decided
        /// whether this button was shown.
        /// </summary>
        public async void OnSearchMapViewButtonClicked(object sender, EventArgs args)
        {
            Events.SearchForAtmsHereButton_Tapped.Track();
            await SearchForAtms(MainMap.VisibleRegion.Center, null, "Searching", true, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens details for the tapped row. The list is collapsed first and the originator is
        /// recorded as List before the detail frame is shown.
        /// </summary>
        private void ATMList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listViewModel = e.Item as LocationListItemViewModel;
            var location = listViewModel?.Location;

            Events.ATMList_Item_Tapped.Track();
            HideAtmListFrame();
            locationDetailFrameOriginator = LocationDetailOriginator.List;
            ShowLocationDetails(location);
        }

        /// <summary>
        /// Tapping empty map closes both bottom sheets. HideLocationDetailFrame also resets the
        /// selected pin to the search pin.
        /// </summary>
        private void MainMap_Tapped(object sender, EventArgs e)
        {
            Events.Map_Tapped.Track();
            HideLocationDetailFrame();
            HideAtmListFrame();
        }

        /// <summary>
        /// Keeps the bottom buttons riding just above whichever sheet is higher on screen.
        /// TranslationY is negative upward, so Math.Min picks the taller one: with the list at -100
        /// and the details at -300, the buttons move to -300. The same handler is attached to both
        /// frames and ignores every other property.
        /// </summary>
        private void RegisterBottomButtonsTranslateYListener()
        {
            PropertyChangedEventHandler propertyChangeHandler = (s, e) =>
            {
                if (e.PropertyName != TranslationYProperty.PropertyName)
                {
                    return;
                }

                var translationY = Math.Min(ATMListFrame.TranslationY, LocationDetailFrame.TranslationY);
                BottomButtons.TranslationY = translationY;
            };

            LocationDetailFrame.PropertyChanged += propertyChangeHandler;
            ATMListFrame.PropertyChanged += propertyChangeHandler;
        }

        /// <summary>
        /// Wires dragging and tapping on the list header. The locals captured by both handlers
        /// track the drag's previous TotalY and whether a drag just happened.
        /// </summary>
        private void RegisterATMListGestureRecognizer()
        {
            var panGestureRecognizer = new PanGestureRecognizer();
            var startTranslationY = ATMListFrame.TranslationY;
            var lastTotalY = 0d;
            var ignoreNextTap = false;

            panGestureRecognizer.PanUpdated += (sender, args) =>
            {
                // Any drag on the header first dismisses the detail frame. Expansion is checked
                // only after that, so the details close even when the list may not move.
                HideLocationDetailFrame();
                if (!atmListCanExpand)
                {
                    return;
                }
                // Set on every pan event, before the status switch. The tap that can follow a drag
                // is then swallowed once by the Tapped handler below.
                ignoreNextTap = true;
                switch (args.StatusType)
                {
                    case GestureStatus.Started:
                        // TotalY starts again from 0 with each pan.
                        lastTotalY = 0;
                        return;
                    case GestureStatus.Running:
                    {
                        // Relocate the frame according to the relative movement of the drag.
                        var deltaRelativePercentY = (args.TotalY - lastTotalY) / (ATMListFrame.Height - ATMListHeaderHeight);
                        // Dividing by the draggable height and multiplying back cancels out, so
                        // the frame moves by exactly the finger's change in TotalY. The result is
                        // clamped between fully open (-Height) and the header-only position. With
                        // TranslationY -300 and TotalY going from 0 to 40, the frame moves to
                        // -260.
                        var newTranslationY = Math.Min(Math.Max(ATMListFrame.TranslationY + deltaRelativePercentY * (ATMListFrame.Height - ATMListHeaderHeight), -ATMListFrame.Height), ATMListHeaderTranslationY);
                        ATMListFrame.TranslationY = newTranslationY;
                        lastTotalY = args.TotalY;
                        return;
                    }
                    case GestureStatus.Completed:
                    {
                        // Fraction of the draggable height still hidden: 0 fully open (TranslationY
                        // -Height), 1 with only the header showing, so under 0.5 means mostly open.
                        var closedPercentY = (ATMListFrame.Height + ATMListFrame.TranslationY) / (ATMListFrame.Height - ATMListHeaderHeight);

                        // Open or close the frame according to the relative movement of the drag's release point.
                        if (closedPercentY < 0.5)
                        {
                            ShowAtmListFrame();
                        }
                        else
                        {
                            HideAtmListFrame();
                        }
                        return;
                    }
                    default:
                        return;
                }
            };
            ATMListHeader.GestureRecognizers.Add(panGestureRecognizer);

            // A plain tap toggles the list, but only while expansion is allowed. A tap straight
            // after a drag only clears the flag.
            ATMListHeader.Tapped += (sender, args) =>
            {
                if (ignoreNextTap)
                {
                    ignoreNextTap = false;
                    return;
                }
                if (AtmListFrameActive && atmListCanExpand)
                {
                    HideAtmListFrame();
                }
                else if (atmListCanExpand)
                {
                    ShowAtmListFrame();
                }
            };
        }

        /// <summary>
        /// Copies the compass heading onto the map and the visible view models, at most about once
        /// per 200 ms. The timestamp only advances when the heading actually changes, so readings
        /// within 200 ms of the last applied change are dropped.
        /// </summary>
        public void Compass_Changed(object source, CompassChangedEventArgs e)
        {
            if (Compass.IsMonitoring)
            {
                var reading = e.Reading;
                var updateMilliseconds = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (updateMilliseconds - lastHeadingUpdateMillisec < 200)
                {
                    return;
                }
                var updatedHeading = reading.HeadingMagneticNorth;
                // The reading is narrowed to float before the comparison, so changes smaller than
                // float precision don't trigger view model updates.
                if (((float)updatedHeading) != MainMap.UserHeading)
                {
                    MainMap.UserHeading = (float)updatedHeading;
                    lastHeadingUpdateMillisec = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    UpdateUserHeadingInViewModels();
                }
            }
        }

        /// <summary>
        /// When the detail frame is open and its view model reports a new height, this slides the
        /// frame so exactly that height shows. It then pads the map's bottom by the same amount and
        /// runs any map move that ShowLocationDetails deferred.
        /// </summary>
        private void LocationDetailFrame_SizeChanged()
        {
            if (LocationDetailFrameActive)
            {
                if (LocationDetailFrame.LocationDetailViewModel.Height < 0)
                {
                    DebugHelpers.L($"{nameof(LocationDetailFrame_SizeChanged)} : Height is invalid {{0}}", LocationDetailFrame.Height);
                    return;
                }
                // The frame is shown by translating it upward, so the currently exposed height is
                // the negated TranslationY. NaN is treated as nothing exposed.
                var translation = -LocationDetailFrame.TranslationY;
                if (double.IsNaN(translation))
                {
                    translation = 0;
                }
                // Positive means the frame must grow upward. For example, a height of 300 with 200
                // exposed gives +100, so the upward easing and duration are used and the frame is
                // translated to -300.
                var deltaTranslation = LocationDetailFrame.LocationDetailViewModel.Height - translation;

                DebugHelpers.L($"{nameof(LocationDetailFrame_SizeChanged)} : delta-translation {{0}}", deltaTranslation);
                if (deltaTranslation != 0)
                {
                    var easing = deltaTranslation >= 0 ? AnimationEasingUpward : AnimationEasingDownOffScreen;
                    var multiplier = 1d;
                    DebugHelpers.L("LocationDetailFrame_SizeChanged : {0} {1} {2} {3}", LocationDetailFrame.LocationDetailViewModel.Height, translation, deltaTranslation, multiplier);

                    var ms = Convert.ToUInt32((deltaTranslation >= 0 ? AnimationDurationUpwardMotion : AnimationDurationDownwardMotion) * multiplier);
                    // Any running TranslateTo is aborted first, so a stale slide toward the old
                    // height doesn't fight this one.
                    LocationDetailFrame.AbortAnimation("TranslateTo");
                    LocationDetailFrame.TranslateTo(0, -LocationDetailFrame.LocationDetailViewModel.Height, ms, easing).ConfigureAwait(false);
                }

                // MapPadding is copied, changed and reassigned as a whole, so the map receives a
                // property change.
                var updatedMapPadding = MainMap.MapPadding;
                updatedMapPadding.Bottom = LocationDetailFrame.LocationDetailViewModel.Height;
                MainMap.MapPadding = updatedMapPadding;

                // The deferred centre or zoom runs only after the bottom padding is set, so the
                // location is centred in the part of the map not covered by the frame. It is
                // cleared after one run.
                if (locationDetailFrameDeferredAction != null)
                {
                    DebugHelpers.L("LocationDetailFrame_SizeChanged :  Is executing deferred action with bottom padding {0}", MainMap.MapPadding.Bottom);

                    locationDetailFrameDeferredAction();
                    locationDetailFrameDeferredAction = null;
                }
            }
        }

        /// <summary>
        /// Re-shows any suggestions from the last query as soon as the box gains focus, then closes
        /// both sheets so the suggestions aren't covered.
        /// </summary>
        private async Task SearchBox_Focused(object sender, FocusEventArgs e)
        {
            Events.SearchBox_Focused.Track();
            if (autocompleteSuggestions.Count > 0)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Enabled on query - just render on focus
                    SearchSuggestions.IsVisible = true;
                }).ConfigureAwait(false);
            }
            HideLocationDetailFrame();
            HideAtmListFrame();
        }

        /// <summary>
        /// TextChanged is detached while the chosen suggestion is written into the box, so the
        /// autocompleter isn't sent it as a new query. The search is then started without awaiting
        /// it.
        /// </summary>
        private void SearchSuggestions_ItemTapped(object sender, ItemTappedEventArgs e) {
            var query = (string)e.Item;
            SearchBox.TextChanged -= SearchBox_TextChanged;
            SearchBox.Text = query;
            SearchBox.TextChanged += SearchBox_TextChanged;
            SearchBox_SearchButtonPressed(SearchBox, new EventArgs()).ConfigureAwait(false);
        }

        private void SearchBox_Unfocused(object sender, FocusEventArgs e)
        {
            Events.SearchBox_Unfocused.Track();
            // One chained assignment hides both the suggestion list and its loading spinner.
            MainThread.InvokeOnMainThreadAsync(() => SearchSuggestions.IsVisible = SearchSuggestionsLoading.IsVisible = false).ConfigureAwait(false);
        }


        /// <summary>
        /// Shows the spinner only while the box has focus and contains non-blank text. A cleared
        /// box therefore doesn't show loading.
        /// </summary>
        private void Autocompleter_OnSearchPredictionsRequested(object sender, EventArgs e)
        {
            if (SearchBox.IsFocused)
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SearchSuggestionsLoading.IsVisible = SearchSuggestionsLoading.IsRunning = !string.IsNullOrWhiteSpace(SearchBox.Text);
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Replaces the suggestion collection with the new results, then sizes and shows the list
        /// on the main thread. With 5 results and a RowHeight of 44, the height is 3 × 44 = 132, or
        /// 133 on Android.
        /// </summary>
        private void Autocompleter_OnSearchPredictionsReceived(object sender, LocationAutocompleteEventArgs e)
        {
            autocompleteSuggestions.Clear();
            foreach (string suggestion in e.Results)
            {
                autocompleteSuggestions.Add(suggestion);
            }
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                SearchSuggestionsLoading.IsVisible = SearchSuggestionsLoading.IsRunning = false;
                if (autocompleteSuggestions.Count > 0)
                {
                    // Max 3 entries
                    var nextHeightRequest = Math.Min(autocompleteSuggestions.Count, 3) * SearchSuggestions.RowHeight;
                    switch (Device.RuntimePlatform) {
                        case Device.Android:
                            // Android needs an extra pixel
                            nextHeightRequest += 1;
                            break;
                    }
                    SearchSuggestions.HeightRequest = nextHeightRequest;
                    // Results that arrive after the box lost focus are stored but not shown.
                    // SearchBox_Focused shows them on the next focus.
                    if (SearchBox.IsFocused)
                    {
                        SearchSuggestions.IsVisible = true;
                    }
                }
                else
                {
                    SearchSuggestions.IsVisible = false;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Every text edit becomes the autocompleter's query, which is what drives the prediction
        /// requested and received events above.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) {
            autocompleter.SearchQuery = e.NewTextValue;
        }

        /// <summary>
        /// Closes the detail frame. It selects the search pin again and lets the list expand and
        /// show its drag handle. It slides the frame down to zero translation, then hides it,
        /// resets the map's bottom padding to the list header height and restores the list opacity
        /// that ShowLocationDetails set to 0.
        /// </summary>
        public void HideLocationDetailFrame()
        {
            Events.ATMDetail_Closed.Track();
            MainMap.SelectedPin = searchLocationPin;
            LocationDetailFrameActive = false;
            atmListCanExpand = true;
            ATMListDragHandle.IsVisible = true;
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await LocationDetailFrame.TranslateTo(0, 0, AnimationDurationDownwardMotion, AnimationEasingDownOffScreen).ConfigureAwait(false);
            }).ConfigureAwait(false);
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                LocationDetailFrame.IsVisible = false;
                var updatedMapPadding = MainMap.MapPadding;
                updatedMapPadding.Bottom = ATMListHeaderHeight;
                MainMap.MapPadding = updatedMapPadding;
                ATMListFrame.Opacity = 1;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Pushes the current map heading into the detail view model and every list item, but only
        /// for frames that are visible. The list items are written from a background task, and each
        /// one reads MainMap.UserHeading at the moment it is updated.
        /// </summary>
        private void UpdateUserHeadingInViewModels()
        {
            if (LocationDetailFrame.IsVisible)
            {
                var detailViewModel = LocationDetailFrame.LocationDetailViewModel;
                if (detailViewModel != null)
                {
                    detailViewModel.UserHeading = MainMap.UserHeading;
                }
            }
            if (ATMListFrame.IsVisible)
            {
                var currentCollection = ATMList.ItemsSource;
                if (currentCollection is IEnumerable<LocationListItemViewModel> list)
                {
                    // Update the headings from a background thread so the UI is not blocked
                    Task.Run(() =>
                    {
                        foreach (var item in list)
                        {
                            item.UserHeading = MainMap.UserHeading;
                        }
                    }).ConfigureAwait(false).GetAwaiter();
                }
            }
        }

        /// <summary>
        /// Same pattern as the heading update, for the last known user position. The list's
        /// ItemsSource is read inside the background task, so a source swapped in meanwhile is the
        /// one updated.
        /// </summary>
        private void UpdateUserLastPositionInViewModels()
        {
            if (LocationDetailFrame.IsVisible)
            {
                if (LocationDetailFrame.LocationDetailViewModel != null)
                {
                    LocationDetailFrame.LocationDetailViewModel.UserLastPosition = userLastPosition;
                }
            }
            if (ATMListFrame.IsVisible)
            {
                Task.Run(() =>
                {
                    var itemsSource = ATMList.ItemsSource as IEnumerable<LocationListItemViewModel>;
                    if (itemsSource != null)
                    {
                        foreach (var item in itemsSource)
                        {
                            item.UserLastPosition = userLastPosition;
                        }
                    }
                }).ConfigureAwait(false).GetAwaiter();
            }
        }

        /// <summary>
        /// Shows details for a location. It blocks list expansion, selects the matching pin (null
        /// if none matches), builds the view model in one layout batch and fades the list out. The
        /// map move is not done here. It is stored for LocationDetailFrame_SizeChanged, which can
        /// pad the map for the frame's real height first.
        /// </summary>
        public void ShowLocationDetails(LocationBase location, bool doZoom = false)
        {
            Events.ATMDetail_Opened.Track(new Dictionary<string, string> { { "ATMID", location.Id }, { "DoZoom", $"{doZoom}" } });
            LocationDetailFrameActive = true;
            atmListCanExpand = false;
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                ATMListDragHandle.IsVisible = false;
                LocationDetailFrame.IsVisible = true;
            }).ConfigureAwait(false);
            MainMap.SelectedPin = MainMap.LocationPins.FirstOrDefault(p => p.Location == location);
            // Without zoom the map only recentres at its current zoom level. With zoom it moves to
            // a region 1 km in radius around the location.
            if (!doZoom)
            {
                locationDetailFrameDeferredAction = new Action(() =>
                {
                    MainMap.CenterMap(new Position(location.Latitude, location.Longitude));
                });
            }
            else
            {
                locationDetailFrameDeferredAction = new Action(() =>
                {
                    MainMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromKilometers(1)));
                });
            }
            LocationDetailFrame.BatchBegin();
            LocationDetailFrame.LocationDetailViewModel = CreateLocationDetailViewModel(location);
            LocationDetailFrame.BatchCommit();
            LocationDetailFrame.LocationDetailViewModel.FocusHeadingCommand?.Execute(null);
            ATMListFrame.Opacity = 0;
        }

        /// <summary>
        /// Slides the list down to the header-only position, scaling the duration by the distance
        /// left to travel. With Height 600 and header 100, a fully open list at -600 gives
        /// -(-500)/500 = 1, the full downward duration. A list at -350 gives 0.5, half the
        /// duration.
        /// </summary>
        public void HideAtmListFrame()
        {
            Events.ATMList_Closed.Track(new Dictionary<string, string> { { "WasPreviouslyHidden", (!AtmListFrameActive).ToString() } });
            var distanceRatioToTravel = -(ATMListFrame.TranslationY + ATMListHeaderHeight) / (ATMListFrame.Height - ATMListHeaderHeight);
            ATMListFrame.TranslateTo(
                0,
                ATMListHeaderTranslationY,
                Convert.ToUInt32(distanceRatioToTravel * AnimationDurationDownwardMotion),
                AnimationEasingDown
            ).ConfigureAwait(false);
            ATMListDragHandle.Source = "details_up_arrow.png";
            AtmListFrameActive = false;
        }

        public void ShowAtmListFrame()
        {
            Events.ATMList_Opened.Track(new Dictionary<string, string> { { "WasPreviouslyOpen", (AtmListFrameActive).ToString() } });
            var distanceRatioToTravel = -(ATMListFrame.TranslationY + ATMListHeaderHeight) / (ATMListFrame.Height - ATMListHeaderHeight);
            // Uses the same ratio as HideAtmListFrame, inverted: from the closed position (-100 in
            // the example) the ratio is 0 and the full upward duration is used.
            var translateTime = Convert.ToUInt32((1 - distanceRatioToTravel) * AnimationDurationUpwardMotion);

            var translationTask = ATMListFrame.TranslateTo(
                0,
                -ATMListFrame.Height,
                translateTime,
                AnimationEasingUpward
            );

            // After the slide ends, the list is scrolled to its first item and accessibility focus
            // moves to the header. This happens only when the list has at least one item.
            translationTask.ContinueWith(task =>
            {
                if (ATMList.ItemsSource != null && ATMList.ItemsSource.Cast<LocationListItemViewModel>().FirstOrDefault() != null)
                {
                    // This needs to run on the main thread, but we are already on a background thread from ContinueWith
                    _ = MainThread.InvokeOnMainThreadAsync(() => ATMList.ScrollTo(ATMList.ItemsSource.Cast<LocationListItemViewModel>().FirstOrDefault(), position: ScrollToPosition.Start, animated: false)).ConfigureAwait(false);
                    AndroidAccessibility.SendFocusEvent(ATMListHeader);
                    iOSAccessibility.SendScreenChangedNotification(ATMListHeader, -1);
                }
            });

            // The flags and drag arrow change at once, without waiting for the slide, so taps
            // during the animation already see the list as open.
            ATMListDragHandle.Source = "details_down_arrow.png";
            AtmListFrameActive = true;
            atmListCanExpand = true;
            ATMListDragHandle.IsVisible = true;
        }

        /// <summary>
        /// Pin taps are ignored while a search is running. Otherwise the details open before the
        /// list is collapsed.
        /// </summary>
        private void LocationPinTapped(object sender, LocationPinClickEventArgs e)
        {
            Events.Map_ATMPin_Tapped.Track(new Dictionary<string, string> { { "InMiddleOfSearch", isCurrentlySearching.ToString() } });
            if (isCurrentlySearching)
            {
                return;
            }
            locationDetailFrameOriginator = LocationDetailOriginator.Map;
            ShowLocationDetails(e.Pin.Location);
            HideAtmListFrame();
        }

        /// <summary>
        /// Finds the user's location and searches for nearby locations. Permission is checked
        /// first. Any earlier request's token is cancelled, and a new one is created and passed to
        /// the search.
        /// </summary>
        public async Task OnUserLocationButtonClicked(object sender, EventArgs args)
        {
            // Check for permission before starting a search
            var status = await App.CheckLocationPermissionOrPromptUserToAllow(true, false).ConfigureAwait(false);
            if (!status)
            {
                DebugHelpers.L($"{nameof(OnUserLocationButtonClicked)} : No user permission granted to perform the user location search!");
                return;
            }
            Events.UserLocationButton_Tapped.Track();
            CurrentAtmApiRequestCancelToken?.Cancel();
            CurrentAtmApiRequestCancelToken = new CancellationTokenSource();
            var token = CurrentAtmApiRequestCancelToken.Token;
            // The button state and header text are captured before they change, so the failure
            // path can restore them.
            var userLocationButtonIsEnabled = UserLocationButton.IsEnabled;
            var originalText = ATMListHeaderLabel.Text;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                UserLocationButton.IsEnabled = false;
                ATMListHeaderLabel.Text = "Finding your location";
                ATMListHeaderLoading.IsVisible = true;
            }).ConfigureAwait(false);

            AndroidAccessibility.SendAnnouncementEvent(UserLocationButton, "Searching for cash access near your location");
            iOSAccessibility.SendAnnouncement("Searching for cash access near your location", iOSAccessibility.ReasonableDelayMilliseconds);

            Position? searchPosition = null;
            string exceptionReason = null;
            try
            {
                searchPosition = await AttemptToFindLocation().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // AttemptToFindLocation wraps the lookup's error, so the cause is the inner one.
                var exception = ex.InnerException;
                // Only an unauthorized geolocation error gets a reason in the alert. Other errors,
                // or a missing inner exception, just leave the position null.
                if (exception is GeolocationException castedException && castedException.Error == GeolocationError.Unauthorized)
                {
                    exceptionReason = "Location permission has not been granted";
                    DebugHelpers.L($"{nameof(OnUserLocationButtonClicked)} :Error with attempt to find location: " + ex.Message + " and inner: " + ex.InnerException.Message);
                }
                else
                {
                    DebugHelpers.L($"{nameof(OnUserLocationButtonClicked)} :Error with attempt to find location: " + ex.Message);
                }
            }

            // Stops silently if this request's token was cancelled during the lookup, for example
            // by a newer tap, so this request doesn't change the UI or start its own search.
            if (token.IsCancellationRequested) return;

            if (!searchPosition.HasValue)
            {
                var alertBody = "Could not find your location";
                if (!string.IsNullOrWhiteSpace(exceptionReason))
                {
                    alertBody += $" - {exceptionReason}";
                }
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    DisplayAlert("Warning", alertBody, "OK").ConfigureAwait(false);
                    UserLocationButton.IsEnabled = userLocationButtonIsEnabled;
                    ATMListHeaderLoading.IsVisible = false;
                    ATMListHeaderLabel.Text = originalText;
                    Map.IsShowingUser = false;
                }).ConfigureAwait(false);
                return;
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The header shows a failure message if no list has ever been loaded, otherwise
                // the text it had before.
                ATMListHeaderLabel.Text = (ATMList.ItemsSource == null) ? "Searching for cash access failed" : originalText;
                Map.IsShowingUser = true;
                Map.UserLocation = searchPosition;
            }).ConfigureAwait(false);

            // Starts continuous location updates, which LocatorService_PositionChanged handles,
            // only if they aren't already running.
            if (!App.LocatorService.IsListening)
            {
                await this.App.StartLocationListener(false).ConfigureAwait(false);
            }
            await SearchForAtms(searchPosition, null, "Searching for cash access near your location", true, false, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies a new GPS fix, unless the fix is null or permission isn't recorded as granted.
        /// The first fix is always accepted. Later fixes are ignored unless latitude or longitude
        /// moved by at least 0.01 degrees: a change of 0.005 in latitude and 0.02 in longitude is
        /// applied, because the longitude change exceeds the tolerance.
        /// </summary>
        private async Task LocatorService_PositionChanged(object sender, PositionEventArgs args)
        {
            var position = args.Position;
            if (position is null || !settingsViewModel.HasGrantedPermission)
            {
                return;
            }

            const float toleranceValue = 0.01f;
            if (userLastPosition != default(Position))
            {
                var latDiff = Math.Abs(position.Latitude - userLastPosition.Latitude);
                var lngDiff = Math.Abs(position.Longitude - userLastPosition.Longitude);
                if (latDiff < toleranceValue && lngDiff < toleranceValue)
                {
                    return;
                }
                DebugHelpers.L($"{nameof(LocatorService_PositionChanged)}: User location has changed, updating map location! lat: {latDiff}, lng {lngDiff}");
            }
            // The stored position is updated before the view models are refreshed, because
            // UpdateUserLastPositionInViewModels reads this field.
            userLastPosition = position.ToXamarinMapsPosition();
            UpdateUserLastPositionInViewModels();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Map.UserLocation = userLastPosition;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a text search for the box's contents. Suggestions are hidden and focus released
        /// first, so the keyboard and list don't cover the results. Any exception, including one
        /// from SearchForAtms, ends in a generic alert and a tracked event that includes the query
        /// and the message.
        /// </summary>
        private async Task SearchBox_SearchButtonPressed(object sender, EventArgs e)
        {
            var address = SearchBox.Text;
            try
            {
                Events.SearchBox_Searched.Track(new Dictionary<string, string> { { "Query", address } });
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SearchSuggestions.IsVisible = false;
                    SearchBox.Unfocus();
                }).ConfigureAwait(false);

                AndroidAccessibility.SendAnnouncementEvent(SearchBox, "Searching");
                iOSAccessibility.SendAnnouncement("Searching", -1);

                await SearchForAtms(null, address, "Searching", true, true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Search result", "Unable to find a suitable location", "OK").ConfigureAwait(false);
                });
                Events.Search_UnableToFindLocationModal.Track(new Dictionary<string, string> { { "Query", address }, { "ExceptionMessage", ex.Message } });
                DebugHelpers.L("Error with search box button press: " + ex.Message);
            }
        }
    }
}
