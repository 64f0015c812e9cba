/*
 * Handles the map page's user input: taps on the map, the list and pins, dragging the list header,
 * compass and position updates, and the search box with its autocomplete suggestions. Two sliding
 * panels, the location list frame and the location detail frame, are moved by setting or animating
 * TranslationY. Shared flags such as LocationDetailFrameActive, AtmListFrameActive and
 * atmListCanExpand record which panel may move. Opening details blocks list dragging and hides the
 * list by opacity, and closing details restores both and resets the map's bottom padding.
 * Recentering the map after details open is stored in locationDetailFrameDeferredAction, which
 * LocationDetailFrame_SizeChanged runs once the panel's new height is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using LannoVan.Api;
using LannoVan.Api.Entities;
using LannoVan.Api.Helpers;
using LannoVan.Extensions;
using LannoVan.Maps;
using LannoVan.ViewModels;
using LannoVan.ViewModels.Details;
using LannoVan.Controls;
using Plugin.Geolocator.Abstractions;
using static LannoVan.App;
using static LannoVan.Maps.Extensions;
using Xamarin.Forms;
using LannoVan.Metrics;
using Position = Xamarin.Forms.Maps.Position;
using Pin = LannoVan.Maps.Pin;

namespace LannoVan
{
    public partial class MapPage : ContentPage
    {
        private void ATMList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The location is read from the row's view model, and the list is recorded as the
            // detail panel's originator before the panel opens.
            LocationBase loc = (e.Item as LocationListItemViewModel)?.Location;
            MetricExtensions.Track(Events.ATMList_Item_Tapped);
            HideAtmListFrame();
            locationDetailFrameOriginator = LocationDetailOriginator.List;
            ShowLocationDetails(loc);
        }

        private void MainMap_Tapped(object sender, EventArgs e)
        {
            // Both hide methods also record their own close metrics, so one map tap logs three
            // events.
            MetricExtensions.Track(Events.Map_Tapped);
            HideLocationDetailFrame();
            HideAtmListFrame();
        }

        /// <summary>
        /// TranslationY is negative when a panel is raised, so the smaller of the two values is the
        /// higher panel and the buttons ride on it. For example, list at -80 and details at -300
        /// place the buttons at -300. One handler instance is attached to both frames.
        /// </summary>
        private void RegisterBottomButtonsTranslateYListener()
        {
            var bottomButtonsTranslateYListener = new PropertyChangedEventHandler((s, e) =>
            {
                // PropertyChanged fires for every property, so only TranslationY changes
                // reposition the buttons.
                if (e.PropertyName != VisualElement.TranslationYProperty.PropertyName)
                    return;

                double minTranslateY = Math.Min(ATMListFrame.TranslationY, LocationDetailFrame.TranslationY);
                BottomButtons.TranslationY = minTranslateY;
            });

            LocationDetailFrame.PropertyChanged += bottomButtonsTranslateYListener;
            ATMListFrame.PropertyChanged += bottomButtonsTranslateYListener;
        }

        private void RegisterATMListGestureRecognizer()
        {
            var gestureRecognizer = new PanGestureRecognizer();

            // These locals are captured by both lambdas below and persist between events;
            // ignoreNextTap is how a drag tells the header's Tapped handler to skip the tap that
            // ends it.
            var  startTranslationY = ATMListFrame.TranslationY;
            var   lastTotalY = 0.0;
            var ignoreNextTap = false;
            gestureRecognizer.PanUpdated += (s, e) =>
            {
                // Dragging is blocked while the detail panel is open, since ShowLocationDetails
                // clears atmListCanExpand.
                if (!atmListCanExpand)
                    return;

                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        // The starting position is kept so that a Canceled gesture can restore it.
                        startTranslationY = ATMListFrame.TranslationY;
                        lastTotalY = 0.0;
                        ignoreNextTap = false;

                        break;
                    case GestureStatus.Running:
                        // TotalY is cumulative since the gesture started, so subtracting the
                        // previous total gives this update's increment. Totals of 10 then 35 give
                        // a delta of 25, which exceeds 20 and marks the gesture as a drag.
                        var deltaY = e.TotalY - lastTotalY;
                        if(Math.Abs(deltaY) > 20)
                            ignoreNextTap = true;

                        var unboundedNewTranslateY = ATMListFrame.TranslationY + deltaY;
                        var upperBound = 0.0;
                        // The frame may move between 0, its resting place, and minus its height
                        // less the header. With a height of 500 and a header of 60 the range is
                        // -440 to 0, so an unclamped -470 becomes -440.
                        var lowerBound = -(ATMListFrame.Height - ATMListHeaderHeight);

                        var newTranslateY = Math.Max(lowerBound, Math.Min(unboundedNewTranslateY, upperBound));

                        // A duration of 0 moves the frame at once, so it tracks the finger.
                        ATMListFrame.TranslateTo(ATMListFrame.TranslationX, newTranslateY, 0);

                        lastTotalY = e.TotalY;

                        break;
                    case GestureStatus.Canceled:
                        ATMListFrame.TranslateTo(ATMListFrame.TranslationX, startTranslationY, AnimationDurationDownwardMotion);
                        break;
                    case GestureStatus.Completed:
                        // After a drag that marked ignoreNextTap, the frame stays where the finger
                        // left it and does not snap open or closed.
                        if (ignoreNextTap)
                            return;

                        // Snaps by comparing how far the frame is raised with the gesture's total
                        // travel. A frame at -300 after a total drag of -120 gives 300 > 120 and
                        // opens.
                        if (Math.Abs(ATMListFrame.TranslationY) > Math.Abs(lastTotalY))
                            ShowAtmListFrame();
                        else
                            HideAtmListFrame();
                        break;
                    default:
                        break;
                }
            };

            ATMListHeader.GestureRecognizers.Add(gestureRecognizer);
            ATMListHeader.Tapped += (s, e) =>
            {
                // Swallows one tap after a large drag, then clears the flag for the next tap.
                if (ignoreNextTap)
                {
                    ignoreNextTap = false;
                    return;
                }

                // Exact equality with ATMListHeaderTranslationY, the closed position
                // HideAtmListFrame animates to, opens the list. Any other position, including one
                // left partway by a drag, closes it.
                if (ATMListFrame.TranslationY == ATMListHeaderTranslationY)
                    ShowAtmListFrame();
                else
                    HideAtmListFrame();
            };
        }

        public void Compass_Changed(object source, CompassChangedEventArgs e)
        {
            // Readings are ignored while the compass is not monitoring.
            if (Compass.IsMonitoring)
            {
                CompassData reading = e.Reading;

                // DateTime ticks are 100 ns units, so dividing by TicksPerMillisecond gives
                // milliseconds. Readings within 200 ms of the last applied one are dropped.
                long nowMillisec = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (nowMillisec - lastHeadingUpdateMillisec < 200)
                    return;

                var newHeading = reading.HeadingMagneticNorth;
                // The reading is compared after the same float cast used to store it. The
                // timestamp only advances when the heading actually changes, so repeated equal
                // readings do not extend the 200 ms window.
                if ((float)newHeading != Map.UserHeading)
                {
                    Map.UserHeading = (float)newHeading;
                    lastHeadingUpdateMillisec = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                    UpdateUserHeadingInViewModels();
                }
            }
        }

        private void LocationDetailFrame_SizeChanged()
        {
            // Only acts while the detail panel is open, since a size change after closing must not
            // lift it again.
            if (!LocationDetailFrameActive)
                return;

            // A negative height is treated as not yet measured, and nothing is moved.
            if(LocationDetailFrame.LocationDetailViewModel.Height < 0)
            {
                DebugHelpers.L("LocationDetailFrameLayout_BindingContextChanged Height is invalid {0}", LocationDetailFrame.Height);
                return;
            }

            // The panel's current lift is the negated TranslationY, with NaN treated as no lift.
            double translation = -LocationDetailFrame.TranslationY;
            if (double.IsNaN(translation))
                translation = 0;

            // delta is how far the panel must still move. With a target height of 320 and the
            // panel at -200, delta is 120, so it rises using the upward easing and duration; a
            // negative delta lowers it with the downward values.
            double delta = LocationDetailFrame.LocationDetailViewModel.Height - translation;
            DebugHelpers.L("LocationDetailFrameLayout_BindingContextChanged delta-translation {0}", delta);
            if (delta != 0)
            {
                var easing = delta >= 0 ? AnimationEasingUpward : AnimationEasingDownOffScreen;

                var scale = 1.0;
                DebugHelpers.L("LocationDetailFrameLayout_BindingContextChanged {0} {1} {2} {3}", LocationDetailFrame.LocationDetailViewModel.Height, translation, delta, scale);
                var duration = Convert.ToUInt32((delta >= 0 ? AnimationDurationUpwardMotion : AnimationDurationDownwardMotion) * scale);
                // Any running TranslateTo is aborted so the new animation starts from the panel's
                // current position.
                LocationDetailFrame.AbortAnimation("TranslateTo");
                LocationDetailFrame.TranslateTo(0, -LocationDetailFrame.LocationDetailViewModel.Height, duration, easing);
            }

            // Thickness is a struct, so it is copied, changed and assigned back for the map to see
            // it. The bottom padding matches the panel height, which keeps map centering clear of
            // the area the panel covers.
            Thickness currentMapPadding = MainMap.MapPadding;
            currentMapPadding.Bottom = LocationDetailFrame.LocationDetailViewModel.Height;
            MainMap.MapPadding = currentMapPadding;

            // The deferred move runs after the padding is set so it centers within the new visible
            // area. It is cleared so it runs once per ShowLocationDetails.
            if (locationDetailFrameDeferredAction != null)
            {
                DebugHelpers.L("LocationDetailFrameLayout_BindingContextChanged Is executing deferred action with bottom padding {0}", MainMap.MapPadding.Bottom);
                locationDetailFrameDeferredAction();
                locationDetailFrameDeferredAction = null;
            }
        }

        private void SearchBox_Focused(object sender, FocusEventArgs e)
        {
            MetricExtensions.Track(Events.SearchBox_Focused);
            // Suggestions left from an earlier query are shown again when the box regains focus.
            if (autocompleteSuggestions.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SearchSuggestions.IsVisible = true;
                });
            }

            HideLocationDetailFrame();
            HideAtmListFrame();
        }

        private void SearchSuggestions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            string suggestion = (string)e.Item;
            // Detaching TextChanged keeps the chosen suggestion from being sent to the
            // autocompleter as a new query. The search then runs directly as if the search button
            // were pressed.
            SearchBox.TextChanged -= SearchBox_TextChanged;
            SearchBox.Text = suggestion;
            SearchBox.TextChanged += SearchBox_TextChanged;
            SearchBox_SearchButtonPressed(SearchBox, new EventArgs());
        }

        private void SearchBox_Unfocused(object sender, FocusEventArgs e)
        {
            MetricExtensions.Track(Events.SearchBox_Unfocused);
            Device.BeginInvokeOnMainThread(() =>
            {
                // The chained assignment hides both the suggestion list and its loading indicator.
                SearchSuggestions.IsVisible = SearchSuggestionsLoading.IsVisible = false;
            });
        }

        private void Autocompleter_OnSearchPredictionsRequested(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The spinner shows only while the box is focused and holds non-blank text. The
                // assigned IsRunning value also sets IsVisible.
                if(SearchBox.IsFocused)
                    SearchSuggestionsLoading.IsVisible = (SearchSuggestionsLoading.IsRunning = !string.IsNullOrWhiteSpace(SearchBox.Text));
            });
        }

        private void Autocompleter_OnSearchPredictionsReceived(object sender, LocationAutocompleteEventArgs e)
        {
            // The shared suggestion list is replaced, not appended to, on every result set.
            autocompleteSuggestions.Clear();
            foreach (string result in e.Results)
            {
                autocompleteSuggestions.Add(result);
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                SearchSuggestionsLoading.IsVisible = (SearchSuggestionsLoading.IsRunning = false);
                if (autocompleteSuggestions.Count > 0)
                {
                    // The list is sized to at most three rows. Five results with a 40-unit
                    // RowHeight give 120, or 121 on Android.
                    var height = Math.Min(autocompleteSuggestions.Count, 3) * SearchSuggestions.RowHeight;
                    if (Device.RuntimePlatform == Device.Android)
                        height += 1;
                    SearchSuggestions.HeightRequest = height;
                    // The list only appears if the box still has focus, since results can arrive
                    // after the user has left it.
                    if (SearchBox.IsFocused)
                        SearchSuggestions.IsVisible = true;
                }
                else
                {
                    SearchSuggestions.IsVisible = false;
                }
            });
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit is handed to the autocompleter, whose results come back through
            // Autocompleter_OnSearchPredictionsReceived.
            autocompleter.SearchQuery = e.NewTextValue;
        }

        public void HideLocationDetailFrame()
        {
            MetricExtensions.Track(Events.ATMDetail_Closed);
            // Selection returns to the search location pin, undoing the selection
            // ShowLocationDetails made.
            MainMap.SelectedPin = searchLocationPin;
            LocationDetailFrameActive = false;
            atmListCanExpand = true;
            ATMListDragHandle.IsVisible = true;
            // The panel is hidden only after it has slid down, so the animation stays visible.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await LocationDetailFrame.TranslateTo(0, 0, AnimationDurationDownwardMotion, AnimationEasingDownOffScreen);
                LocationDetailFrame.IsVisible = false;
            });
            // The map's bottom padding falls back to the list header height, and the list, faded
            // out by ShowLocationDetails, is made opaque again.
            Thickness currentMapPadding = MainMap.MapPadding;
            currentMapPadding.Bottom = ATMListHeaderHeight;
            MainMap.MapPadding = currentMapPadding;
            ATMListFrame.Opacity = 1;
        }


        private void UpdateUserHeadingInViewModels()
        {
            // Only panels that are visible get the new heading. Hidden ones keep older values
            // until the next update.
            if (LocationDetailFrame.IsVisible)
            {
                var detailViewModel = LocationDetailFrame.LocationDetailViewModel;
                if (detailViewModel != null)
                    detailViewModel.UserHeading = Map.UserHeading;
            }

            if (ATMListFrame.IsVisible)
            {
                if (ATMList.ItemsSource is IEnumerable<LocationListItemViewModel> loc)
                {
                    foreach (LocationListItemViewModel p in loc)
                        p.UserHeading = Map.UserHeading;
                }
            }
        }

        private void UpdateUserLastPositionInViewModels()
        {
            // The last known position goes to the detail view model and to every list row, in the
            // same way as headings.
            if (LocationDetailFrame.IsVisible && LocationDetailFrame.LocationDetailViewModel != null)
                LocationDetailFrame.LocationDetailViewModel.UserLastPosition = userLastPosition;

            if (ATMListFrame.IsVisible)
            {
                if (ATMList.ItemsSource is IEnumerable<LocationListItemViewModel> loc)
                {
                    foreach (LocationListItemViewModel p in loc)
                        p.UserLastPosition = userLastPosition;
                }
            }
        }

        public void ShowLocationDetails(LocationBase location, bool doZoom = false)
        {
            // location.Id is read here, so the location must be non-null.
            MetricExtensions.Track(Events.ATMDetail_Opened, new Dictionary<string, string>
            {
                { "ATMID", location.Id },
                { "DoZoom", doZoom.ToString() }
            });
            LocationDetailFrameActive = true;
            atmListCanExpand = false;
            ATMListDragHandle.IsVisible = false;
            LocationDetailFrame.IsVisible = true;
            // No pin is selected if none holds this location.
            MainMap.SelectedPin = MainMap.LocationPins.FirstOrDefault(p => p.Location == location);

            // Moves to ATM location after view has updated
            locationDetailFrameDeferredAction = () =>
            {
                if(doZoom == false)
                    MainMap.CenterMap(new Position(location.Latitude, location.Longitude));
                else
                    MainMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Xamarin.Forms.Maps.Distance.FromKilometers(1)));
            };

            // Batching groups the view model change into one layout update of the panel.
            LocationDetailFrame.BatchBegin();
            LocationDetailFrame.LocationDetailViewModel = CreateLocationDetailViewModel(location);
            LocationDetailFrame.BatchCommit();
            LocationDetailFrame.LocationDetailViewModel.FocusHeadingCommand?.Execute(null);
            
            // The list is hidden by opacity instead of movement, and HideLocationDetailFrame
            // restores it.
            ATMListFrame.Opacity = 0;
        }

        public void HideAtmListFrame()
        {
            MetricExtensions.Track(Events.ATMList_Closed, new Dictionary<string, string>
            {
                { "WasPreviouslyHidden", (!AtmListFrameActive).ToString() }
            });

            // The animation time is proportional to how far the list is raised above the closed
            // position. With a height of 500, a header of 60 and TranslationY -280, the fraction
            // is 220 / 440 = 0.5, so half the downward duration is used.
            double animationPercentage = -(ATMListFrame.TranslationY + ATMListHeaderHeight) / (ATMListFrame.Height - ATMListHeaderHeight) ;
            ATMListFrame.TranslateTo(0, ATMListHeaderTranslationY, Convert.ToUInt32(animationPercentage * AnimationDurationDownwardMotion), AnimationEasingDown);
            ATMListDragHandle.Source = "details_up_arrow.png";
            AtmListFrameActive = false;
        }

        public void ShowAtmListFrame()
        {
            MetricExtensions.Track(Events.ATMList_Opened, new Dictionary<string, string>
            {
                { "WasPreviouslyOpen", AtmListFrameActive.ToString() }
            });

            // The same fraction is used to open, and the remaining part, 1 - 0.5, sets the time
            // left for the upward move.
            double animationPercentage = -(ATMListFrame.TranslationY + ATMListHeaderHeight) / (ATMListFrame.Height - ATMListHeaderHeight);
            
            // The continuation can run off the main thread, so ScrollTo is sent to it. The list
            // scrolls to its first row and accessibility focus moves to the header, but only when
            // the list has at least one row.
            ATMListFrame.TranslateTo(0, -ATMListFrame.Height, Convert.ToUInt32((1.0 - animationPercentage) * AnimationDurationUpwardMotion), AnimationEasingUpward).ContinueWith(_ =>
            {
                if (ATMList.ItemsSource != null && ATMList.ItemsSource.Cast<LocationListItemViewModel>().FirstOrDefault() != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ATMList.ScrollTo(ATMList.ItemsSource.Cast<LocationListItemViewModel>().FirstOrDefault(), ScrollToPosition.Start, false);
                    });
                    AndroidAccessibility.SendFocusEvent(ATMListHeader);
                    iOSAccessibility.SendScreenChangedNotification(ATMListHeader, -1);
                }
            });
            ATMListDragHandle.Source = "details_down_arrow.png";
            AtmListFrameActive = true;
            // Opening the list also allows dragging and shows the drag handle.
            atmListCanExpand = true;
            ATMListDragHandle.IsVisible = true;
        }

        private void LocationPinTapped(object sender, LocationPinClickEventArgs e)
        {
            MetricExtensions.Track(Events.Map_ATMPin_Tapped, new Dictionary<string, string>
            {
                { "InMiddleOfSearch", isCurrentlySearching.ToString() }
            });
            // Pin taps are ignored while a search is running, though the tap is still tracked.
            if (isCurrentlySearching)
                return;

            locationDetailFrameOriginator = LocationDetailOriginator.Map;
            ShowLocationDetails(e.Pin.Location);
            // The list is hidden after details open, so the map is recorded as the panel's
            // originator.
            HideAtmListFrame();
        }

        public async void OnUserLocationButtonClicked(object sender, EventArgs args)
        {
            MetricExtensions.Track(Events.UserLocationButton_Tapped);

            // A newer press cancels the earlier one's token, and the earlier call then returns at
            // the cancellation check below without touching the UI.
            CurrentAtmApiRequestCancelToken?.Cancel();
            CurrentAtmApiRequestCancelToken = new CancellationTokenSource();
            var token = CurrentAtmApiRequestCancelToken.Token;

            // The button's prior enabled state is kept so the failure path can restore it.
            var userLocationButtonIsEnabled = UserLocationButton.IsEnabled;
            UserLocationButton.IsEnabled = false;

            var originalText = ATMListHeaderLabel.Text;
            ATMListHeaderLabel.Text = "Finding your location";
            ATMListHeaderLoading.IsVisible = true;

            AndroidAccessibility.SendAnnouncementEvent(UserLocationButton, "Searching for cash access near your location");
            iOSAccessibility.SendAnnouncement("Searching for cash access near your location", iOSAccessibility.ReasonableDelayMilliseconds);

            Position? searchPosition = null;
            string exceptionReason = null;
            // The permission check runs outside the try. When it returns false, no lookup is made
            // and no alert is shown.
            var status = await App.CheckLocationPermissionOrPromptUserToAllow(true);
            try
            {
                if (status)
                    searchPosition = await AttemptToFindLocation();
            }
            catch (AggregateException ex)
            {
                // Only AggregateException is caught here. An unauthorized geolocation error adds a
                // reason to the message, and any other error is only logged.
                if ((ex.InnerException as GeolocationException)?.Error == GeolocationError.Unauthorized)
                {
                    exceptionReason = "Location permission has not been granted";
                    DebugHelpers.L("Error with attempt to find location: " + ex.Message + " and inner: " + ex.InnerException.Message);
                }
                else
                {
                    DebugHelpers.L("Error with attempt to find location: " + ex.Message);
                }
            }

            if (token.IsCancellationRequested)
                return;

            // On failure the button, header label and spinner are restored, and the user marker is
            // hidden.
            if (!searchPosition.HasValue)
            {
                string reportedError = "Could not find your location";
                if (!string.IsNullOrWhiteSpace(exceptionReason))
                    reportedError = $"{reportedError} - {exceptionReason}";

                if (status)
                    DisplayAlert("Warning", reportedError, "OK");

                UserLocationButton.IsEnabled = userLocationButtonIsEnabled;

                ATMListHeaderLoading.IsVisible = false;
                ATMListHeaderLabel.Text = originalText;

                Map.IsShowingUser = false;

                return;
            }

            // The header shows a failure message when the list has no items source, and otherwise
            // keeps its earlier text.
            ATMListHeaderLabel.Text = ATMList.ItemsSource == null ? "Searching for cash access failed" : originalText;

            Map.IsShowingUser = true;
            Map.UserLocation = searchPosition;

            // The position listener is started only if it is not already running, so repeated
            // presses do not start it twice.
            if (!App.LocatorService.IsListening)
                await App.StartLocationListener(false);

            // The search runs with the token made above, so a later press can cancel it.
            await SearchForAtms(searchPosition, null, "Searching for cash access near your location", true, false, token);
        }

        private async void LocatorService_PositionChanged(object sender, PositionEventArgs args)
        {
            Plugin.Geolocator.Abstractions.Position p = args.Position;
            // Null positions are skipped. Others are converted to map positions and pushed to the
            // view models and the map.
            if(p != null)
            {
                userLastPosition = p.ToXamarinMapsPosition();
                UpdateUserLastPositionInViewModels();
                Map.UserLocation = userLastPosition;
            }
        }

        private async void SearchBox_SearchButtonPressed(object sender, EventArgs e)
        {
            // Any exception from the search is caught, shown as an alert and tracked together with
            // the query text.
            string address = SearchBox.Text;

            try
            {
                MetricExtensions.Track(Events.SearchBox_Searched, new Dictionary<string, string>
                {
                    { "Query", address }
                });
                Device.BeginInvokeOnMainThread(() => {
                    SearchSuggestions.IsVisible = false;
                    SearchBox.Unfocus();
                });
                AndroidAccessibility.SendAnnouncementEvent(SearchBox, "Searching");
                iOSAccessibility.SendAnnouncement("Searching", -1);

                // No cancellation token is passed, so this search is not cancelled through
                // CurrentAtmApiRequestCancelToken.
                await SearchForAtms(null, address, "Searching", true, true, null);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", "Unable to find a suitable location", "OK");
                MetricExtensions.Track(Events.Search_UnableToFindLocationModal, new Dictionary<string, string>
                {
                    { "Query", address },
                    { "ExceptionMessage", ex.Message }
                });
                DebugHelpers.L("Error with search box button press: " + ex.Message);
            }
        }

        protected void PlotAtmsOnMap(IEnumerable<LocationBase> atms, Position? initialSelectedPinPosition = null)
        {
            // The selected pin is replaced by a new "Search target" pin at the given position, or
            // cleared when none is given. Then all location pins are rebuilt from the factory.
            MainMap.SelectedPin = !initialSelectedPinPosition.HasValue ? null : new Pin
            {
                Position = initialSelectedPinPosition.Value,
                Label = "Search target"
            };
            MainMap.LocationPins.Clear();

            foreach (var atm in atms)
                MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(atm));
        }

        protected MapSpan GetMapSpanForAtms(IEnumerable<LocationBase> locations, Position? centerPoint = null)
        {
            // An empty sequence yields null, not a span.
            if (!locations.Any()) return null;

            // xmax starts at MaxValue and takes Math.Min, so it ends as the smallest latitude, and
            // xmin ends as the largest. ymax and ymin do the same for longitude.
            var xmax = double.MaxValue;
            var ymax = double.MaxValue;
            var xmin = double.MinValue;
            var ymin = double.MinValue;

            foreach (var location in locations)
            {
                xmax = Math.Min(xmax, location.Latitude);
                xmin = Math.Max(xmin, location.Latitude);

                ymax = Math.Min(ymax, location.Longitude);
                ymin = Math.Max(ymin, location.Longitude);
            }

            double latDelta;
            double longDelta;

            // Calculate region to include all found locations as well as the target location
            if (!centerPoint.HasValue)
            {
                // Without a center the span is the bounding box, centered at its middle. Latitudes
                // 10 and 12 give a delta of 2 and a center latitude of 11. A single location gives
                // deltas of 0.
                latDelta = Math.Abs(xmin - xmax);
                longDelta = Math.Abs(ymin - ymax);
                centerPoint = new Position(xmax + (xmin - xmax) / 2.0, ymax + (ymin - ymax) / 2.0);
            }
            else
            {
                // With a center the span is twice the larger distance to either edge, so it stays
                // symmetric. Center 11.5 with latitudes 10 and 12 gives 2 × 1.5 = 3.
                latDelta = 2.0 * Math.Max(Math.Abs(centerPoint.Value.Latitude - xmax), Math.Abs(centerPoint.Value.Latitude - xmin));
                longDelta = 2.0 * Math.Max(Math.Abs(centerPoint.Value.Longitude - ymax), Math.Abs(centerPoint.Value.Longitude - ymin));
            }

            var span = new MapSpan(centerPoint.Value, latDelta, longDelta);

            return span;
        }
    }
}
