/*
 * Runs ATM searches and switches the map page between search results and favourites. SearchForAtms
 * gets a position, either from a geocoded query or from a given point. It adopts or cancels the
 * in-flight token in CurrentAtmApiRequestCancelToken and calls the API. On success it moves the
 * map, plots pins and fills ATMList on the main thread; on failure it restores the lastGood*
 * header and list state. DisplayFavouriteLocation and DisplayFavouriteLocations cancel any running
 * search through the same token source and clear the loading state it leaves, because a cancelled
 * search returns early. The remaining methods build the location detail view model, its shared
 * commands and the pan gesture that drags the detail panel, and make back-button presses close
 * open panels first.
 */
using Plugin.Geofence;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LannoVan.DAL;
using LannoVan.Services;
using LannoVan.Utilities;
using LannoVan.ViewModels;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Command = Xamarin.Forms.Command;
using GeolocatorPosition = Plugin.Geolocator.Abstractions.Position;
using Point = System.Drawing.Point;
using System.Collections.ObjectModel;
using System.Net;
using LannoVan.Api.Entities;
using System.Net.Http;
using Position = Xamarin.Forms.Maps.Position;
using LannoVan.ViewModels.Details;
using LannoVan.Controls.Details;
using LannoVan.Controls;
using LannoVan.Api.Models;
using LannoVan.ViewModels.Utility;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Accessibility = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Accessibility;
using LannoVan.Metrics;
using LannoVan.Commands;
using LannoVan.Maps;

namespace LannoVan
{
public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Callers give either a position or a query; when a query is given, its geocoded result
        /// replaces the position. Passing cancellationToken lets a caller share an existing token;
        /// without one, this search takes over CurrentAtmApiRequestCancelToken and cancels
        /// whichever search held it. The two bool flags decide whether the map centres on the
        /// searched point and whether that point gets its own pin.
        /// </summary>
        protected async Task SearchForAtms(Position? position = null, string query = null,
            string searchingText = "Searching", bool centerOnSearchPosition = true, bool plotSearchPositionPin = true, CancellationToken? cancellationToken = null)
        {
            // Stays null when the search stops before the API call or when the call throws;
            // continue_ is false on those paths, and it guards every later read of
            // atms.SearchResults.
            AtmSearchResponse atms = null;

            // Tracks whether the search should go on. Each stage can only clear it, and it is
            // ANDed with the token's state between stages so that a cancelled search stops before
            // touching the UI.
            var continue_ = true;

            // Created up front so that, when no token is passed in, this search owns a fresh
            // source that the next search can cancel.
            var localCancelToken = new CancellationTokenSource();

            // Setup a new loading screen.
            isCurrentlySearching = true;

            var token = localCancelToken.Token;
            // No caller token: cancel the previous search's source and register this one, so the
            // previous search sees cancellation at its next check and returns.
            if (cancellationToken == null)
            {
                CurrentAtmApiRequestCancelToken?.Cancel();
                CurrentAtmApiRequestCancelToken = localCancelToken;
            }
            else
            {
                // When the caller supplies a token, the local source is not needed, so it is
                // disposed.
                localCancelToken.Dispose();
                token = cancellationToken.Value;
                // If the caller's token does not belong to the current source, that source is
                // cancelled and the field is cleared, so nothing later cancels the caller's token
                // through this field. A caller that passes CurrentAtmApiRequestCancelToken.Token
                // keeps that source in place.
                if (cancellationToken != CurrentAtmApiRequestCancelToken?.Token)
                {
                    CurrentAtmApiRequestCancelToken?.Cancel();
                    CurrentAtmApiRequestCancelToken = null;
                }
            }
            // Queued to the main thread. Shows the loading header, hides the list and detail
            // panels and disables the user location button until the final block re-enables it.
            Device.BeginInvokeOnMainThread(() =>
            {
                ATMListHeaderLabel.Text = searchingText;
                ATMListHeaderSearchFiltersActiveLabel.IsVisible = advancedSearchViewModel.AdvancedSearch;
                atmListCanExpand = false;
                ATMListDragHandle.IsVisible = false;
                ATMListHeaderLoading.IsVisible = true;
                if (AtmListFrameActive)
                    HideAtmListFrame();
                if (LocationDetailFrameActive)
                    HideLocationDetailFrame();
                UserLocationButton.IsEnabled = false;
            });
            // A zero-length fade hides the search frame at once. The ContinueWith callback is not
            // tied to the UI thread, so IsVisible is set through the main thread.
            await SearchMapViewFrame.FadeTo(0, 0).ContinueWith(_ =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SearchMapViewFrame.IsVisible = false;
                });
            });

            // default(Position), with latitude and longitude both 0, serves as the "no position"
            // marker for the checks below.
            var searchPosition = position ?? default(Position);
            continue_ &= !token.IsCancellationRequested;

            // Do some address resolution searching.
            if (query != null)
            {
                // Try to find a match for the query.
                var addresses = await geoCoder.GetPositionsForAddressAsync(query);
                // Only the first geocoder match is used; an empty result yields default(Position),
                // which the next check treats as not found.
                searchPosition = addresses.FirstOrDefault();

                // Not found: records a metric with the query text, alerts the user and stops the
                // search.
                if (searchPosition == default(Position))
                {
                    MetricExtensions.Track(LannoVan.Metrics.Events.Search_UnableToFindLocationModal, new Dictionary<string, string> {
                        {"Query", query },
                    });
                    DisplayAlert("Warning", "Unable to find the location you have searched for.", "OK");
                    continue_ = false;
                }
            }
            else if (searchPosition == default(Position))
            {
                // Neither a query nor a position was given, so there is no point to search around.
                DisplayAlert("Warning", "Search could not be completed due to an internal problem.", "OK");
                continue_ = false;
            }

            // Checked again after the geocoding await, since a newer search may have started while
            // it ran.
            continue_ &= !token.IsCancellationRequested;

            if (continue_)
            {
                // Recorded before the request so that a failure can roll it back to
                // lastGoodRequestedPosition in the restore branch.
                lastRequestedPosition = searchPosition;
                try
                {
                    // Search for new ATMs based on new position.
                    atms = await SearchForATMsAtPosition(searchPosition, advancedSearchViewModel, token)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception ex)
                {

                    // Any exception ends the search; the branches below only choose the alert
                    // text.
                    continue_ = false;
                    bool timedOut = false;
                    if (ex is OperationCanceledException)
                    {
                        // Only a cancellation of this search's own token means a newer search
                        // replaced this one; that search owns the loading state, so this one
                        // returns with no alert and no restore. Any other
                        // OperationCanceledException, such as an HTTP client timeout whose
                        // exception carries the client's own cancelled token, is reported as a
                        // timeout.
                        if (token.IsCancellationRequested)
                        {
                            // This seems to fire when a new request is started while this one is still waiting.
                            // Otherwise invoking the function would cause a null reference exception because the secondary request is already running.
                            // No need to do clean up or error reporting here.
                            return;
                        }
                        else
                        {
                            timedOut = true;
                        }
                    }


                    // Alerts are chosen in this order: timeout, then connection failure
                    // (WebException or HttpRequestException), then a JsonReaderException wrapped
                    // in an AggregateException shown as the server being down, then a generic
                    // message. Each alert has the exception text appended.
                    bool internetProblem = ex is WebException || ex is HttpRequestException;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (timedOut)
                        {
                            DisplayAlert("Warning", "Could not search for ATMs, the internet connection timed " +
                                "out." + "\n\n" + DebugHelpers.ExceptionToString(ex), "OK")
                                .ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else if (internetProblem)
                        {
                            DisplayAlert("Warning", "Could not search for ATMs, no internet connection available.\n\n" +
                                DebugHelpers.ExceptionToString(ex), "OK").ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else if (ex is AggregateException
                            && ((AggregateException)ex).InnerException is JsonReaderException)
                        {
                            DisplayAlert("Warning", "Could not search for ATMs, the server is not available right now. " +
                                "Please try again later.\n\n" + DebugHelpers.ExceptionToString(ex), "OK").ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else
                        {
                            DisplayAlert("Warning", "Could not search for ATMs.\n\n" +
                                DebugHelpers.ExceptionToString(ex), "OK").ConfigureAwait(continueOnCapturedContext: false);
                        }
                    });
                }
            }

            // Checked again after the API await. An empty result list counts as a failure, so the
            // user is told nothing was found and the previous list is restored.
            continue_ &= !token.IsCancellationRequested;
            if (continue_ && atms.SearchResults.Count <= 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Search", "No cash access locations found near this location.", "OK")
                        .ConfigureAwait(continueOnCapturedContext: false);
                });
                continue_ = false;
            }

            // A cancelled search returns here without restoring or clearing the loading state; the
            // search or favourites view that replaced it owns that state.
            if (token.IsCancellationRequested)
            {
                return;
            }

            if (continue_)
            {
                // Success path on the main thread: move the map, plot the pins, and rebuild the
                // list using a distance comparer from userLastPosition.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Move the map to show the ATM locations near it.
                    var positionAroundAtms = GetMapSpanForAtms(atms.SearchResults, centerOnSearchPosition ? searchPosition : default(Position?));
                    Map.MoveToRegion(positionAroundAtms);

                    // Now we can put the pins down on the map for the user.
                    PlotAtmsOnMap(atms.SearchResults, plotSearchPositionPin ? searchPosition : default(Position?));

                    // Update the list view in the bottom of the map.
                    var viewModel = new ObservableCollection<LocationListItemViewModel>(atms.SearchResults.OrderBy(a => a, new ViewModels.LocationDistanceComparer(userLastPosition))
                        .Select(CreateListViewModel));

                    // Marks the list as search results and copies the new state into the lastGood*
                    // fields, which a later failed search restores.
                    atmListSource = AtmListSource.Search;
                    lastGoodAtmListCanExpand = atmListCanExpand = true;
                    lastGoodRequestedPosition = lastRequestedPosition;
                    // lastSearchedText and lastSearchedPosition are updated only for text
                    // searches; the directions command reads them through the lambdas set in
                    // CreateLocationDetailCommands.
                    if (query != null)
                    {
                        lastSearchedText = query;
                        lastSearchedPosition = searchPosition;
                    }

                    ATMList.ItemsSource = viewModel;

                    ATMListHeaderLabel.Text = "Access to Cash Results";
                    ATMListDragHandle.IsVisible = true;
                    // Saved after the header text is set, so that the restore branch puts back
                    // exactly this header.
                    lastGoodAtmListSearchFiltersShown = ATMListHeaderSearchFiltersActiveLabel.IsVisible;
                    lastGoodAtmListHeaderText = ATMListHeaderLabel.Text;

                });
                // Notify accessibility that the new list has been loaded.
                AndroidAccessibility.SendAnnouncementEvent(ATMList, "ATM List updated. Tap on ATM list to view results.");
                // Both announcements are sent right after the UI update is queued, not after it
                // has run; the iOS one is delayed by ReasonableDelayMilliseconds.
                iOSAccessibility.SendAnnouncement("ATM List updated. Tap on ATM list to view results.",
                    iOSAccessibility.ReasonableDelayMilliseconds);
            }
            else
            {
                // Put the last state back on the map.

                atmListCanExpand = lastGoodAtmListCanExpand;
                // lastRequestedPosition was overwritten before the request; it goes back to the
                // last successful value, as the expand flag does.
                lastRequestedPosition = lastGoodRequestedPosition;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Puts back the header text and filter badge that the start of the search
                    // replaced with searchingText.
                    ATMListHeaderLabel.Text = lastGoodAtmListHeaderText;
                    ATMListHeaderSearchFiltersActiveLabel.IsVisible = lastGoodAtmListSearchFiltersShown;
                });
            }


            // Loading finished.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reached on every path except the two cancellation returns, so failed or empty
                // searches also clear the spinner and re-enable the location button.
                ATMListHeaderLoading.IsVisible = false;
                isCurrentlySearching = false;
                UserLocationButton.IsEnabled = true;
            });

        }
        /// <summary>
        /// Packs the position's latitude and longitude and the advanced search settings into an
        /// AtmSearchRequest for App.Api. The token lets a newer search or a favourites view abort
        /// the call.
        /// </summary>
        protected Task<AtmSearchResponse> SearchForATMsAtPosition(Position location, ViewModels.AtmAdvancedSearchViewModel advancedSearchParams, CancellationToken cancellationToken)
        {
            return App.Api.SearchForLocationsAroundPoint(new AtmSearchRequest()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                AdvancedSearchParameters = advancedSearchViewModel
            }, cancellationToken);
        }

        /// <summary>
        /// Switches the page to favourites, selects the given location's pin and opens its detail
        /// panel. Does nothing for null.
        /// </summary>
        public void DisplayFavouriteLocation(Api.Entities.LocationBase atm)
        {
            if (atm == null)
                return;
            DebugHelpers.L("DisplayFavouriteLocation {0}", atm.Id);

            // Remove pins from map for searches
            Map.LocationPins.Clear();
            try
            {
                // Cancel(true) stops at the first exception a registered callback throws; such
                // exceptions are only logged, so the favourites still show.
                CurrentAtmApiRequestCancelToken?.Cancel(true);
            }
            catch (Exception ex)
            {
                DebugHelpers.L("Error from cancellation of query: " + ex.Message + ", stack trace: " + ex.StackTrace);
            }

            // The adapter receives a distance comparer built from userLastPosition and uses
            // CreateListViewModel to build each row.
            var viewModel = new FavouritesListAdapter(App.FavouriteLocations, new ViewModels.LocationDistanceComparer(userLastPosition),
                CreateListViewModel);

            foreach (var item in viewModel)
            {
                var pin = locationPinFactory.CreateLocationPin(item.Location);
                Map.LocationPins.Add(pin);
                DebugHelpers.L("DisplayFavouriteLocation Added AtmPin for {0} (atm is {1})", item.Location?.Id, item.Location);

                // The pin is chosen by matching Id; if no favourite matches, SelectedPin keeps its
                // previous value.
                if (pin.Location.Id.Equals(atm.Id))
                {
                    DebugHelpers.L("DisplayFavouriteLocation Selecting AtmPin for {0}", item.Location?.Id);
                    Map.SelectedPin = pin;
                }
            }

            // Remove the location pin made by a previous search.
            if (searchLocationPin != null && Map.SelectedPin == searchLocationPin)
            {
                DebugHelpers.L("DisplayFavouriteLocation is removing selected pin");
                Map.SelectedPin = null;
            }
            searchLocationPin = null;

            // These assignments match the success block of SearchForAtms, including the lastGood*
            // fields, so a later failed search restores the favourites header rather than an older
            // search's header.
            ATMList.ItemsSource = viewModel;
            atmListSource = AtmListSource.Favourites;
            // Marks the detail as opened from the list, so back, the heading tap and a downward
            // pan return to the list.
            locationDetailFrameOriginator = LocationDetailOriginator.List;
            ATMListHeaderLabel.Text = lastGoodAtmListHeaderText = "Your favourite ATMs";
            ATMListHeaderSearchFiltersActiveLabel.IsVisible = lastGoodAtmListSearchFiltersShown = false;
            lastGoodAtmListCanExpand = atmListCanExpand = true;
            ATMListDragHandle.IsVisible = true;
            ATMListHeaderLoading.IsVisible = false;
            // The cancelled search leaves these for this method to reset.
            isCurrentlySearching = false;
            UserLocationButton.IsEnabled = true;

            // The list frame is hidden before the chosen favourite's detail panel is shown.
            HideAtmListFrame();

            ShowLocationDetails(atm, animate: true);

            DebugHelpers.L("DisplayFavouriteLocation END IsTrackingUser {0}", Map.IsTrackingUser);
        }

        /// <summary>
        /// Shows all favourites as pins and in the open list, and cancels any running search the
        /// same way DisplayFavouriteLocation does.
        /// </summary>
        public void DisplayFavouriteLocations()
        {
            // Remove pins from map for ATMs
            Map.LocationPins.Clear();
            // The search pin is dropped and no pin stays selected.
            Map.SelectedPin = searchLocationPin = null;
            try
            {
                CurrentAtmApiRequestCancelToken?.Cancel(true);
            }
            catch (Exception ex)
            {
                DebugHelpers.L("Error from cancellation of query: " + ex.Message + ", stack trace: " + ex.StackTrace);
            }
            var viewModel = new FavouritesListAdapter(App.FavouriteLocations, new ViewModels.LocationDistanceComparer(userLastPosition),
                CreateListViewModel);
            foreach (var item in viewModel)
            {
                Map.LocationPins.Add(locationPinFactory.CreateLocationPin(item.Location));
            }

            ATMList.ItemsSource = viewModel;
            atmListSource = AtmListSource.Favourites;
            ATMListHeaderLabel.Text = lastGoodAtmListHeaderText = "Your favourite locations";
            ATMListHeaderSearchFiltersActiveLabel.IsVisible = lastGoodAtmListSearchFiltersShown = false;
            atmListCanExpand = lastGoodAtmListCanExpand = true;


            ATMListHeaderLoading.IsVisible = false;
            isCurrentlySearching = false;
            UserLocationButton.IsEnabled = true;

            ATMListDragHandle.IsVisible = true;
            HideLocationDetailFrame();
            ShowAtmListFrame();

            // The bottom padding is set to the list frame's height while MoveToRegion runs, so the
            // open list's height is reserved. Afterwards it is reset to the header height.
            var newMapPadding = Map.MapPadding;
            newMapPadding.Bottom = ATMListFrame.Height;
            Map.MapPadding = newMapPadding;
            // Bounding box of all favourites. Min and Max throw on an empty sequence, so this
            // needs at least one favourite.
            var minLat = App.FavouriteLocations.Min(atm => atm.Latitude);
            var minLon = App.FavouriteLocations.Min(atm => atm.Longitude);
            var maxLat = App.FavouriteLocations.Max(atm => atm.Latitude);
            var maxLon = App.FavouriteLocations.Max(atm => atm.Longitude);
            // Each span is at least 0.005 degrees. Favourites at latitudes 51.500 and 51.502 give
            // 0.002, raised to 0.005 and centred on 51.501; a single favourite gets a 0.005 box
            // around it.
            var latitudeDelta = Math.Max(maxLat - minLat, 0.005);
            var longitudeDelta = Math.Max(maxLon - minLon, 0.005);
            Map.MoveToRegion(new MapSpan(new Position((maxLat + minLat) / 2, (maxLon + minLon) / 2), latitudeDelta, longitudeDelta));

            newMapPadding.Bottom = MapPage.ATMListHeaderHeight;
            Map.MapPadding = newMapPadding;

            // Moves screen reader focus to the list header on both platforms.
            iOSAccessibility.SendScreenChangedNotification(ATMListHeader);
            AndroidAccessibility.SendFocusEvent(ATMListHeader);
        }

        /// <summary>
        /// Override of back button presses. Open panels are closed before navigating back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The metric records which view opened the detail panel.
            MetricExtensions.Track(Events.Android_BackButtonPressed, new Dictionary<string, string> {
                {"Originator", locationDetailFrameOriginator.ToString() }
            });

            if (LocationDetailFrameActive)
            {
                // A detail opened from the list goes back to the list; any other originator closes
                // both panels. Returning true consumes the press, so the page is not left.
                switch (locationDetailFrameOriginator)
                {
                    case LocationDetailOriginator.List:
                        HideLocationDetailFrame();
                        ShowAtmListFrame();
                        break;
                    default:
                        HideLocationDetailFrame();
                        HideAtmListFrame();
                        break;
                }
                return true;
            }
            else if (AtmListFrameActive)
            {
                HideAtmListFrame();
                return true;
            }

            // With no panel open, the default back navigation applies.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Builds the shared commands that CreateLocationDetailViewModel attaches to each new
        /// detail view model, so this must run first. The directions command gets lambdas, so it
        /// reads lastSearchedText, userLastPosition and lastSearchedPosition when it runs, not as
        /// they are now.
        /// </summary>
        public void CreateLocationDetailCommands()
        {
            CreateLocationDetailHeadingTappedCommand();
            locationDetailFavouriteTappedCommand = new LocationToggleFavouriteCommand(() => this);
            locationDetailDirectionsTappedCommand = new LocationDirectionsCommand(
                settingsViewModel, () => lastSearchedText, () => userLastPosition, () => lastSearchedPosition, () => this);
            locationDetailFeedbackTappedCommand = new LocationFeedbackCommand();
        }

        private void CreateLocationDetailHeadingTappedCommand()
        {
            // A local captured by the lambda, so its value persists across taps of this command
            // instance and starts fresh when the command is rebuilt.
            bool ignoreNextTap = false;
            locationDetailHeadingTappedCommand = new Command(_ =>
            {
                // Ignore tap when buttons within are used, so they don't trigger this tap action.
                if (ignoreNextTap)
                {
                    ignoreNextTap = false;
                    return;
                }

                // Taps while the panel is closed do nothing.
                if (!locationDetailFrameActive)
                    return;

                HideLocationDetailFrame();
                // Only a detail opened from the list reopens the list on close.
                if (locationDetailFrameOriginator == LocationDetailOriginator.List)
                    ShowAtmListFrame();
            });
        }
        /// <summary>
        /// Replaces the detail frame's view model. The old one is first unsubscribed and disposed,
        /// so its Height changes stop resizing the frame.
        /// </summary>
        public LocationDetailViewModel CreateLocationDetailViewModel(LocationBase location)
        {
            var detailViewModel = (LocationDetailFrame.LocationDetailViewModel);

            // Dispose of old view model.
            if (detailViewModel != null)
            {
                detailViewModel.PropertyChanged -= LocationDetailFrame_LocationDetailViewModel_PropertyChanged;
                detailViewModel.Dispose();
            }

            detailViewModel = null;

            // The concrete location type picks the view model; both kinds receive the same
            // position, heading, settings, favourites and image resolver. Any other type throws
            // NotImplementedException with the type name.
            if (location is Atm atm)
            {
                detailViewModel = new AtmDetailViewModel(
                    atm,
                    userLastPosition: userLastPosition,
                    userLastHeading: MainMap.UserHeading,
                    settings: settingsViewModel,
                    favouritesList: App.FavouriteLocations,
                    locationImageResolver: locationImageResolver);
            }
            else if (location is PostOffice postOffice)
            {
                detailViewModel = new PostOfficeDetailViewModel(
                    postOffice,
                    userLastPosition: userLastPosition,
                    userLastHeading: MainMap.UserHeading,
                    settings: settingsViewModel,
                    favouritesList: App.FavouriteLocations,
                    locationImageResolver: locationImageResolver);
            }
            else
            {
                throw new NotImplementedException(location.GetType().Name);
            }

            // Height changes resize the frame, the pan gesture drags it, and the commands from
            // CreateLocationDetailCommands handle close, favourite, directions and feedback.
            detailViewModel.PropertyChanged += LocationDetailFrame_LocationDetailViewModel_PropertyChanged;
            detailViewModel.ContentGestureRecognizers.Add(BuildLocationDetailPanGestureRecognizer(detailViewModel));
            detailViewModel.CloseCommand = locationDetailHeadingTappedCommand;
            detailViewModel.FavouritesButtonClickCommand = locationDetailFavouriteTappedCommand;
            detailViewModel.DirectionsButtonClickCommand = locationDetailDirectionsTappedCommand;
            detailViewModel.FeedbackButtonClickCommand = locationDetailFeedbackTappedCommand;

            return detailViewModel;
        }

        private void LocationDetailFrame_LocationDetailViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Height changes are handled; they trigger LocationDetailFrame_SizeChanged.
            if (e.PropertyName == nameof(LocationDetailViewModel.Height))
            {
                LocationDetailFrame_SizeChanged();
            }
        }

        /// <summary>
        /// TranslationY is kept between 0 and -vm.Height; -vm.Height is fully raised, which is
        /// where the release animation goes. On release the panel either hides or animates fully
        /// open.
        /// </summary>
        public PanGestureRecognizer BuildLocationDetailPanGestureRecognizer(LocationDetailViewModel vm)
        {
            // Handle pan so user can shrink detail view.
            var detailPanGesture = new PanGestureRecognizer();
            var startTranslationY = LocationDetailFrame.TranslationY;
            var lastTotalY = 0d;
            detailPanGesture.PanUpdated += (s, ea) =>
            {
                // Once the detail panel is closed, further pan events only reset the offset.
                if (!locationDetailFrameActive)
                {
                    LocationDetailFrame.TranslationY = 0;
                    return;
                }

                // On start, records where the drag began and resets the movement tracker.
                if (ea.StatusType == GestureStatus.Started)
                {
                    startTranslationY = LocationDetailFrame.TranslationY;
                    lastTotalY = 0;
                }
                else if (ea.StatusType == GestureStatus.Running)
                {
                    // Android adds TotalY to the current offset on each update; other platforms
                    // add it to the offset at the start.
                    if (Device.RuntimePlatform == Device.Android)
                        LocationDetailFrame.TranslationY = LocationDetailFrame.TranslationY + ea.TotalY;
                    else
                        LocationDetailFrame.TranslationY = startTranslationY + ea.TotalY;

                    lastTotalY = ea.TotalY;
                }
                // Clamps the offset to the range -vm.Height to 0 after every event.
                if (LocationDetailFrame.TranslationY > 0)
                {
                    LocationDetailFrame.TranslationY = 0;
                }
                else if (LocationDetailFrame.TranslationY < -vm.Height)
                {
                    LocationDetailFrame.TranslationY = -vm.Height;
                }

                if (ea.StatusType == GestureStatus.Completed)
                {
                    // Fraction of the panel still raised: a height of 400 at an offset of -300
                    // gives 0.75.
                    var ratio = -LocationDetailFrame.TranslationY / vm.Height;

                    // Moving downwards.
                    if (!(lastTotalY < 0) && ratio < 0.9)
                    {
                        // Hides when the last movement was not upward (lastTotalY is 0 or more)
                        // and less than 0.9 of the panel remains raised; for example, 0.75 closes.
                        // An upward last movement, or a ratio of 0.9 or more, snaps the panel open
                        // instead.
                        HideLocationDetailFrame();

                        // Re-show the list if the user clicked it.
                        if (locationDetailFrameOriginator == LocationDetailOriginator.List)
                            ShowAtmListFrame();
                    }
                    else
                    {
                        // Animation time scales with the distance left: at a ratio of 0.75 it
                        // takes a quarter of AnimationDurationUpwardMotion.
                        LocationDetailFrame.TranslateTo(0, -vm.Height, Convert.ToUInt32((1.0 - ratio) * AnimationDurationUpwardMotion), AnimationEasingUpward);
                    }
                }
                else
                {
                    // Completed events skip this, so the release decision uses the last TotalY
                    // seen before release.
                    lastTotalY = ea.TotalY;
                }
            };
            return detailPanGesture;
        }

        /// <summary>
        /// Row builder for both search results and favourites; it reads the user's position and
        /// heading when called.
        /// </summary>
        public LocationListItemViewModel CreateListViewModel(LocationBase atm)
        {
            return new LocationListItemViewModel(atm, userLastPosition, MainMap.UserHeading, settingsViewModel, locationImageResolver);
        }
    }
}
