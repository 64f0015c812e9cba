/*
 * Runs location searches for the map page and shows their results. A search can start from a
 * position or from a text query, which is geocoded first. It cancels any earlier request, calls
 * the API, plots the results as pins, fits the map region around them and fills the list. If a
 * search fails or finds nothing, the header is restored from the lastGood fields kept by the last
 * successful search or favourites display. The same file shows favourites on the map, handles the
 * hardware back button, and builds the location detail view models. Those view models take their
 * command instances from fields that CreateLocationDetailCommands fills, so that method has to run
 * before CreateLocationDetailViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LannoVan.Core.Api;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Api.Models;
using LannoVan.Core.Commands;
using LannoVan.Core.Controls;
using LannoVan.Core.Helpers;
using LannoVan.Core.Maps;
using LannoVan.Core.Metrics;
using LannoVan.Core.ViewModels;
using LannoVan.Core.ViewModels.Details;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Pin = LannoVan.Core.Maps.Pin;

namespace LannoVan.Core
{
    /// <summary>
    /// Represents the map, where results for ATM locations are displayed to the user.
    /// </summary>
    public partial class MapPage : ContentPage
    {
        #region protected methods

        /// <summary>
        /// Shows the given <see cref="LocationBase"/> instances on the <see cref="CustomMap"/>.
        /// </summary>
        protected void PlotAtmsOnMap(IEnumerable<LocationBase> atms, Position? initialSelectedPinPosition = null)
        {
            // The selected pin is replaced on every call: a new pin at the search target when a
            // position is given, otherwise no selection.
            MainMap.SelectedPin = initialSelectedPinPosition is {} pos
                ? new Pin {Position = pos, Label = "Search target"}
                : null;

            // Pins from an earlier search or from favourites are removed first, so the map only
            // ever shows the locations passed in.
            MainMap.LocationPins.Clear();


            foreach (var atm in atms)
            {
                // Pins are built by the factory, one for each location, in the order the sequence
                // yields them.
                MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(atm));
            }
        }

        /// <summary>
        /// Calculates an optimal map windows for showing the given <see cref="LocationBase"/> instances
        /// on a map. This means a <see cref="MapSpan"/> close to the given instances. This map span can be
        /// also centered on the given <paramref name="centerPoint"/>.
        /// </summary>
        protected MapSpan GetMapSpanForAtms(IEnumerable<LocationBase> locations, Position? centerPoint = null)
        {
            // An empty sequence gives no span. SearchForAtms only calls this after checking for at
            // least one result.
            if (!locations.Any())
            {
                return null;
            }
            
            double minLongitude;
            double maxLongitude;
            // The minimums start at double.MaxValue and the maximums at double.MinValue, so the
            // first location sets all four bounds.
            double minLatitude = minLongitude = double.MaxValue;
            double maxLatitude = maxLongitude = double.MinValue;

            // first collect max span around all locations,
            foreach (var atm in locations)
            {
                minLatitude = Math.Min(minLatitude, atm.Latitude);
                maxLatitude = Math.Max(maxLatitude, atm.Latitude);
                minLongitude = Math.Min(minLongitude, atm.Longitude);
                maxLongitude = Math.Max(maxLongitude, atm.Longitude);
            }
            
            // ...then if center point is specified, use it and make bounds around the center point, ...
            double offsetHeight;
            double offsetWidth;
            if (!centerPoint.HasValue)
            {
                // With no center given, the span is the bounding box of all locations, centred on
                // its midpoint. For example, latitudes 51.0 and 51.2 with longitudes -0.2 and 0.0
                // give center (51.1, -0.1) and deltas 0.2 by 0.2.
                offsetHeight = Math.Abs(maxLatitude - minLatitude);
                offsetWidth = Math.Abs(maxLongitude - minLongitude);
                centerPoint = new Position((minLatitude + maxLatitude)/2, (minLongitude + maxLongitude)/2);
            }
            else
            {
                // With a center given, each delta is twice the larger distance from the center to
                // either edge, so a box centred there still covers every location. For example,
                // center latitude 51.05 with bounds 51.0 and 51.2 gives max(0.05, 0.15) × 2 = 0.3,
                // covering 50.9 to 51.2.
                offsetHeight = 2*Math.Max(Math.Abs(centerPoint.Value.Latitude - minLatitude),
                    Math.Abs(centerPoint.Value.Latitude - maxLatitude));
                offsetWidth = 2*Math.Max(Math.Abs(centerPoint.Value.Longitude - minLongitude),
                    Math.Abs(centerPoint.Value.Longitude - maxLongitude));
            }

            // A single location with no center gives zero deltas, and they are passed on as they
            // are.
            return new MapSpan(centerPoint.Value, offsetHeight, offsetWidth);
        }


        /// <summary>
        /// Searches for ATMs on the given <paramref name="position"/> and <paramref name="query"/> coordinates.
        /// If <paramref name="query"/> is valid, it overrides the given <paramref name="position"/>.
        /// While the search is being performed, it shows the progress to the user and after the search completes, it
        /// displays the resulting ATM instances.
        /// </summary>
        /// <param name="query">If specified, this query will be used for searching.</param>
        /// <param name="position">If not specified, the last known position for the user,
        /// will be used.</param>
        protected async Task SearchForAtms(Position? position = null, string query = null,
            string searchingText = "Searching", bool centerOnSearchPosition = true, bool plotSearchPositionPin = true, CancellationToken? cancellationToken = null)
        {
            // The @continue flag is ANDed at each stage: cancellation, geocoding, the request and
            // the result count. Once false, every later stage is skipped and the failure branch
            // restores the last good list state.
            AtmSearchResponse atms = null;
            var @continue = true;

            // A fresh source is made on each call, but it is only kept when the caller supplies no
            // token of its own.
            var cts = new CancellationTokenSource();
            isCurrentlySearching = true;
            
            // cancel current elastic search if any running
            if (!cancellationToken.HasValue)
            {
                // With no caller token, the search uses its own token, cancels whatever request is
                // in progress, and stores its source so the next search or favourites display can
                // cancel it.
                cancellationToken = cts.Token;
                CurrentAtmApiRequestCancelToken?.Cancel();
                CurrentAtmApiRequestCancelToken = cts;
            }
            else
            {
                // A caller-supplied token makes the local source unneeded. If that token differs
                // from the current request's token, the current request is cancelled and the field
                // is cleared, so later calls have nothing of this search to cancel.
                cts.Dispose();
                if (cancellationToken != CurrentAtmApiRequestCancelToken?.Token)
                {
                    CurrentAtmApiRequestCancelToken?.Cancel();
                    CurrentAtmApiRequestCancelToken = null;
                }
            }

            // show searching label
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The header switches to the searching state. The list cannot expand, the drag
                // handle is hidden and the spinner is shown until the final reset at the end of
                // this method.
                ATMListHeaderLabel.Text = searchingText;
                ATMListHeaderSearchFiltersActiveLabel.IsVisible = advancedSearchViewModel.AdvancedSearch;
                atmListCanExpand = false;
                ATMListDragHandle.IsVisible = false;
                ATMListHeaderLoading.IsVisible = true;

                // hide ATM list and location details UI
                if (AtmListFrameActive)
                {
                    HideAtmListFrame();
                }

                if (LocationDetailFrameActive)
                {
                    HideLocationDetailFrame();
                }

                // The user location button stays disabled while the search runs. It is re-enabled
                // in the final step, or by the favourites methods after a cancellation.
                UserLocationButton.IsEnabled = false;
            }).ConfigureAwait(false);

            // hide the search map button
            await SearchMapViewFrame.FadeTo(0, 0).ContinueWith(_ =>
            {
                // The fade has zero duration, so the button disappears at once. The hide itself is
                // posted to the main thread without being awaited, so the search does not wait for
                // it.
                MainThread.InvokeOnMainThreadAsync(() => SearchMapViewFrame.IsVisible = false)
                    .ConfigureAwait(false);
            }).ConfigureAwait(false);

            // A missing position becomes the default Position, which the checks below treat as "no
            // position".
            var searchPosition = position ?? default;

            @continue &= !cancellationToken.Value.IsCancellationRequested;
            
            // if we have specified query instead of the position - perform geocoding to search for
            // the position.
            if (!String.IsNullOrWhiteSpace(query))
            {
                // A non-blank query overrides any position passed in. Only the first geocoded
                // match is used, and no match leaves the default position.
                var positions = await geoCoder.GetPositionsForAddressAsync(query).ConfigureAwait(false);

                searchPosition = positions.FirstOrDefault();
                // No geocoding match tracks an analytics event, shows an alert, and ends this
                // search through the failure branch.
                if (searchPosition == default)
                {
                    // there are no positions available for that query
                    Events.Search_UnableToFindLocationModal.Track(new Dictionary<string, string>()
                        {{"Query", query}});
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        DisplayAlert("Search results", "Unable to find the location you have searched for.", "OK");
                    }).ConfigureAwait(false);
                    @continue = false;
                }
            }
            else
            {
                // if we don't have valid search position, and also no query, there is nothing we can do, so at least display a message
                if (searchPosition == default)
                {
                    // Neither a query nor a position leaves nothing to search. The alert is posted
                    // without waiting, and the search is stopped.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Warning", "Search could not be completed due to an internal problem.", "OK");
                    });
                    @continue = false;
                }
            }

            // Cancellation is checked again here because geocoding may have taken long enough for
            // a newer search to cancel this one.
            @continue &= !cancellationToken.Value.IsCancellationRequested;
            
            if (@continue)
            {
                // The requested position is recorded before the call. If the search later fails,
                // it is reset to lastGoodRequestedPosition.
                lastRequestedPosition = searchPosition;

                try
                {
                    // Exceptions from the API call are all caught below. Any of them ends the
                    // search, either returning at once or going to the failure branch.
                    atms = await SearchForATMsAtPosition(searchPosition, advancedSearchViewModel,
                        cancellationToken.Value).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any exception stops the result handling. What follows only chooses the alert
                    // text, or returns at once when cancelled.
                    @continue = false;

                    var timedOut = false;
                    if (ex is OperationCanceledException)
                    {
                        // When this search's own token was cancelled, it returns without restoring
                        // the header or clearing the spinner. The newer search or favourites
                        // display that cancelled it is left to set that UI state.
                        if (cancellationToken.Value.IsCancellationRequested)
                        {
                            // all this is due to cancellation request, we can just return
                            return;
                        }
                        else
                        {
                            // An OperationCanceledException while our own token is not cancelled
                            // comes from elsewhere, such as an HTTP client timeout, whose
                            // exception carries the client's own cancelled token, and is reported
                            // as a timeout.
                            timedOut = true;
                        }
                    }

                    // WebException and HttpRequestException are reported as having no connection,
                    // unless the timeout case was already chosen.
                    var internetProblem = ex is WebException || ex is HttpRequestException;

                    // The alert is picked in order of priority: timeout, then connection problem,
                    // then unreadable JSON wrapped in an AggregateException, then a generic
                    // message. In the internal test environment each message also carries the
                    // exception details. The alert is posted without waiting.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (timedOut)
                        {
                            if (App.IsInternalTestEnvironment)
                            {
                                DisplayAlert("Warning",
                                    "Could not search for ATMs, the internet connection timed out." + "\n\n" +
                                    DebugHelpers.ExceptionToString(ex),
                                    "OK");
                            }
                            else
                            {
                                DisplayAlert("Warning", "Could not search for ATMs, the internet connection timed out.",
                                    "OK");
                            }
                        }
                        else if (internetProblem)
                        {
                            if (App.IsInternalTestEnvironment)
                            {
                                DisplayAlert("Warning",
                                    "Could not search for ATMs, no internet connection available." + "\n\n" +
                                    DebugHelpers.ExceptionToString(ex),
                                    "OK");
                            }
                            else
                            {
                                DisplayAlert("Warning", "Could not search for ATMs, no internet connection available.",
                                    "OK");
                            }
                        }
                        else
                        {
                            // do proper analysis to tell user what is wrong
                            if (ex is AggregateException aggEx && aggEx.InnerException is JsonReaderException)
                            {
                                // An AggregateException whose inner exception is a
                                // JsonReaderException means the response could not be parsed as
                                // JSON, and the user is told the server is unavailable.
                                if (App.IsInternalTestEnvironment)
                                {
                                    DisplayAlert("Warning",
                                        "Could not search for ATMs, the server is not available right now. Please try again later." +
                                        "\n\n" + DebugHelpers.ExceptionToString(ex),
                                        "OK");
                                }
                                else
                                {
                                    DisplayAlert("Warning",
                                        "Could not search for ATMs, the server is not available right now. Please try again later.",
                                        "OK");
                                }
                            }
                            else
                            {
                                if (App.IsInternalTestEnvironment)
                                {
                                    DisplayAlert("Warning",
                                        "Could not search for ATMs." + "\n\n" + DebugHelpers.ExceptionToString(ex),
                                        "OK");
                                }
                                else
                                {
                                    DisplayAlert("Warning", "Could not search for ATMs.", "OK");
                                }
                            }
                        }
                    });
                }
            }

            // Another cancellation check, since the request may have finished after a newer search
            // cancelled this one.
            @continue &= !cancellationToken.Value.IsCancellationRequested;

            if (@continue)
            {
                // check for 0 atms
                if (!(atms.SearchResults.Count > 0))
                {
                    // When @continue is still true here, the request succeeded, so atms is not
                    // null. An empty result list shows an alert and is treated as a failure, so
                    // the previous list stays.
                    MainThread.BeginInvokeOnMainThread(() => DisplayAlert("Search", "No cash access locations found near this location.", "OK"));
                    @continue = false;
                }
            }

            // A cancelled search returns here without the downgrade or the final reset, the same
            // as the cancellation case above.
            if (cancellationToken.Value.IsCancellationRequested) 
                return;
            
            if (@continue)
            {
                // All map and list changes for a successful search run together in one main-thread
                // call.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // move map to new place
                    var atmsSpan = GetMapSpanForAtms(atms.SearchResults, centerOnSearchPosition ? searchPosition : (Position?) null);
                    // With centerOnSearchPosition set, the span is centred on the search position,
                    // so both it and all results are visible. Otherwise the span is the results'
                    // own bounding box.
                    MainMap.MoveToRegion(atmsSpan);
                    // The search position pin is only plotted and selected when
                    // plotSearchPositionPin is set.
                    PlotAtmsOnMap(atms.SearchResults, plotSearchPositionPin ? searchPosition : (Position?) null);

                    // build new list view model
                    var atmsList = new ObservableCollection<LocationListItemViewModel>(atms.SearchResults
                        .OrderBy(a => a, new LocationDistanceComparer(userLastPosition))
                        .Select(CreateListViewModel));

                    // preserve current state for possible future downgrades
                    atmListSource = AtmListSource.Search;
                    // The lastGood fields save this successful state. A later failed search
                    // restores the header, filter label, expandability and requested position from
                    // them.
                    lastGoodAtmListCanExpand = atmListCanExpand = true;
                    lastGoodRequestedPosition = lastRequestedPosition;
                    // Only query-based searches update lastSearchedText and lastSearchedPosition.
                    // The directions command reads these values through its getters each time it
                    // runs.
                    if (query != null)
                    {
                        // search has modified the text, preserve the result
                        lastSearchedText = query;
                        lastSearchedPosition = searchPosition;
                    }

                    // assign new source to the list
                    ATMList.ItemsSource = atmsList;
                    ATMListHeaderLabel.Text = "Access to Cash Results";
                    // The drag handle comes back only on success. The failure branch does not
                    // re-show it.
                    ATMListDragHandle.IsVisible = true;

                    // The header text and filter label visibility are saved after being set, so a
                    // later downgrade shows exactly this header.
                    lastGoodAtmListSearchFiltersShown = ATMListHeaderSearchFiltersActiveLabel.IsVisible;
                    lastGoodAtmListHeaderText = ATMListHeaderLabel.Text;
                }).ConfigureAwait(false);

                // The list update is announced on both platforms. Each call is presumably handled
                // only by its own platform's helper.
                AndroidAccessibility.SendAnnouncementEvent(ATMList, "ATM List updated. Tap on ATM list to view results.");
                iOSAccessibility.SendAnnouncement("ATM List updated. Tap on ATM list to view results.", iOSAccessibility.ReasonableDelayMilliseconds);
            }
            else
            {
                // downgrade to last usable instances
                atmListCanExpand = lastGoodAtmListCanExpand;
                // On failure or no results, the list's expandability and the requested position go
                // back to their last good values. The header label and filter label are restored
                // on the main thread.
                lastRequestedPosition = lastGoodRequestedPosition;
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // restore old fields, objects should already exist
                    ATMListHeaderLabel.Text = lastGoodAtmListHeaderText;
                    ATMListHeaderSearchFiltersActiveLabel.IsVisible = lastGoodAtmListSearchFiltersShown;
                }).ConfigureAwait(false);
            }

            // The spinner, the searching flag and the location button are reset for both success
            // and failure. A cancelled search never reaches this step.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                ATMListHeaderLoading.IsVisible = false;
                isCurrentlySearching = false;
                UserLocationButton.IsEnabled = true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        ///   Returns the ATM's at a given Latitude/Longitude
        ///   coordinates, including information from the API.
        /// </summary>
        /// <param name="location">The Latitude/Longitude Point of search.</param>
        /// <returns>The response collection containing locations</returns>
        protected async Task<AtmSearchResponse> SearchForATMsAtPosition(Position location, AtmAdvancedSearchViewModel advancedSearchParams, CancellationToken cancellationToken)
        {
            // A request is built from the position's latitude and longitude plus the
            // advanced-search view model, and sent with the given token. Exceptions reach the
            // catch in SearchForAtms.
            return await App.Api.SearchForLocationsAroundPoint(new AtmSearchRequest()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                AdvancedSearchParameters = advancedSearchViewModel
            }, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Shows all favourites on the map and list, with the given location selected and its
        /// details open. A null location leaves everything unchanged.
        /// </summary>
        public void DisplayFavouriteLocation(LocationBase atm)
        {
            if (atm == null)
            {
                return;
            }

            DebugHelpers.L("DisplayFavouriteLocation {0}", atm.Id);
            MainMap.LocationPins.Clear();

            try
            {
                // Cancel(true) stops at the first exception thrown by a registered callback and
                // rethrows it. It is caught and logged so that favourites are still shown.
                CurrentAtmApiRequestCancelToken?.Cancel(true);
            }
            catch (Exception ex)
            {
                DebugHelpers.L("Error from cancellation of query: " + ex.Message + ", stack trace: " + ex.StackTrace);
            }

            // build new list view model
            var atmsList = new FavouritesListAdapter(App.FavouriteLocations, new LocationDistanceComparer(userLastPosition), CreateListViewModel);

            // plot the found atms on the map
            foreach (var item in atmsList)
            {
                // Each favourite gets a pin. The pin whose location id equals the given id is
                // selected, and if several match, the last one wins.
                var locationPin = locationPinFactory.CreateLocationPin(item.Location);
                MainMap.LocationPins.Add(locationPin);

                DebugHelpers.L("DisplayFavouriteLocation Added AtmPin for {0} (atm is {1})", item.Location?.Id, item.Location);
                if (locationPin.Location.Id.Equals(atm.Id))
                {
                    DebugHelpers.L("DisplayFavouriteLocation Selecting AtmPin for {0}", item.Location?.Id);
                    MainMap.SelectedPin = locationPin;
                }
            }

            // If no favourite matched and the selection is still the search location pin, it is
            // cleared so no stale search pin stays selected.
            if (searchLocationPin != null && MainMap.SelectedPin == searchLocationPin)
            {
                DebugHelpers.L("DisplayFavouriteLocation is removing selected pin");
                MainMap.SelectedPin = null;
            }

            searchLocationPin = null;

            // assign new source to the list
            ATMList.ItemsSource = atmsList;
            atmListSource = AtmListSource.Favourites;
            // The detail frame is marked as opened from the list, so closing it or pressing back
            // returns to the favourites list.
            locationDetailFrameOriginator = LocationDetailOriginator.List;

            // get rid of unwanted UI elements
            ATMListHeaderLabel.Text = lastGoodAtmListHeaderText = "Your favourite ATMs";
            ATMListHeaderSearchFiltersActiveLabel.IsVisible = lastGoodAtmListSearchFiltersShown = false;
            atmListCanExpand = lastGoodAtmListCanExpand = true;
            ATMListDragHandle.IsVisible = true;
            ATMListHeaderLoading.IsVisible = false;
            // The cancelled search leaves these for this method to reset.
            isCurrentlySearching = false;
            UserLocationButton.IsEnabled = true;

            HideAtmListFrame();
            // The list frame is hidden first, then the chosen location's details open with zoom.
            ShowLocationDetails(atm, doZoom: true);

            DebugHelpers.L("DisplayFavouriteLocation END IsTrackingUser {0}", MainMap.IsTrackingUser);
        }

        /// <summary>
        /// Shows every favourite as a pin and in the list, cancels any running search, and fits the
        /// map around all favourites.
        /// </summary>
        public void DisplayFavouriteLocations()
        {
            MainMap.LocationPins.Clear();
            // Both the selection and the search location pin are cleared, so no search pin
            // survives in the favourites view.
            MainMap.SelectedPin = searchLocationPin = null;
            
            try
            {
                // Cancellation exceptions are logged and swallowed, as in
                // DisplayFavouriteLocation.
                CurrentAtmApiRequestCancelToken?.Cancel(true);
            }
            catch (Exception ex)
            {
                DebugHelpers.L("Error from cancellation of query: " + ex.Message + ", stack trace: " + ex.StackTrace);
            }

            // build new list view model
            var atmsList = new FavouritesListAdapter(App.FavouriteLocations, new LocationDistanceComparer(userLastPosition), CreateListViewModel);

            // plot the found atms on the map
            foreach (var item in atmsList)
            {
                // The pins follow the adapter's order, which is sorted by distance from the user's
                // last position.
                MainMap.LocationPins.Add(locationPinFactory.CreateLocationPin(item.Location));
            }

            // assign new source to the list
            ATMList.ItemsSource = atmsList;
            atmListSource = AtmListSource.Favourites;
            

            // get rid of unwanted UI elements
            ATMListHeaderLabel.Text = lastGoodAtmListHeaderText = "Your favourite locations";
            ATMListHeaderSearchFiltersActiveLabel.IsVisible =
                lastGoodAtmListSearchFiltersShown = false;
            atmListCanExpand = lastGoodAtmListCanExpand = true;
            ATMListHeaderLoading.IsVisible = false;
            isCurrentlySearching = false;
            UserLocationButton.IsEnabled = true;
            // The list header values are saved as last-good state, so a later failed search falls
            // back to this header.
            ATMListDragHandle.IsVisible = true;
            

            // The detail frame is closed and the list opened before the map moves, so the list
            // frame's height is available for the padding below.
            HideLocationDetailFrame();
            ShowAtmListFrame();

            var mapPadding = MainMap.MapPadding;
            // The map is moved while the bottom padding equals the list frame height. Afterwards
            // the padding is set back to ATMListHeaderHeight.
            mapPadding.Bottom = ATMListFrame.Height;
            MainMap.MapPadding = mapPadding;

            // pot map at the proper place
            var minLat = App.FavouriteLocations.Min(atm => atm.Latitude);
            var minLong = App.FavouriteLocations.Min(atm => atm.Longitude);
            var maxLat = App.FavouriteLocations.Max(atm => atm.Latitude);
            var maxLong = App.FavouriteLocations.Max(atm => atm.Longitude);

            // Each delta is at least 0.005 degrees. For example, a single favourite at (51.5,
            // -0.1) gives zero spread, so the span is 0.005 by 0.005, centred on that favourite.
            var latDiff = Math.Max(maxLat - minLat, 0.005);
            var longDiff = Math.Max(maxLong - minLong, 0.005);

            MainMap.MoveToRegion(new MapSpan(new Position((maxLat + minLat)/2, (maxLong + minLong)/2), latDiff, longDiff));

            mapPadding.Bottom = ATMListHeaderHeight;
            MainMap.MapPadding = mapPadding;
            
            // Accessibility focus moves to the list header on both platforms. The -1 argument is
            // passed through as it is.
            iOSAccessibility.SendScreenChangedNotification(ATMListHeader, - 1);
            AndroidAccessibility.SendFocusEvent(ATMListHeader);
        }

        
        #endregion

        #region event handlers

        /// <summary>
        /// Back closes one layer at a time and returns true when it has handled the press. Only
        /// when no frame is open does the base page handle it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Events.Android_BackButtonPressed.Track(new Dictionary<string, string>()
                {{"Originator", locationDetailFrameOriginator.ToString()}});
            if (LocationDetailFrameActive)
            {
                switch (locationDetailFrameOriginator)
                {
                    // Details opened from the list go back to the list. Details opened from the
                    // map, or from an unknown source, close completely.
                    case LocationDetailOriginator.List:
                        HideLocationDetailFrame();
                        ShowAtmListFrame();
                        break;
                    case LocationDetailOriginator.Map:
                    default:
                        HideLocationDetailFrame();
                        HideAtmListFrame();
                        break;
                }

                return true;
            }
            else
            {
                if (AtmListFrameActive)
                {
                    HideAtmListFrame();
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        #endregion
        
        #region command construction

        /// <summary>
        /// The heading command must be created first. All four commands are stored in fields that
        /// CreateLocationDetailViewModel attaches to every new detail view model. The directions
        /// command gets getters, so it reads the current search text and positions when it runs,
        /// not when it is built.
        /// </summary>
        public void CreateLocationDetailCommands()
        {
            CreateLocationDetailHeadingTappedCommand();
            
            locationDetailFavouriteTappedCommand = new LocationToggleFavouriteCommand(()=>this);
            locationDetailDirectionsTappedCommand = new LocationDirectionsCommand(settingsViewModel,()=>lastSearchedText, () => userLastPosition, () =>lastSearchedPosition, ()=>this);
            locationDetailFeedbackTappedCommand = new LocationFeedbackCommand();
        }
        
        private void CreateLocationDetailHeadingTappedCommand()
        {
            // ignoreNextTap is a local captured by the command's lambda, so its value lasts
            // between taps. While true, one tap is ignored and the flag is reset.
            var ignoreNextTap = false;
            locationDetailHeadingTappedCommand = new Command(_ =>
            {
                if (ignoreNextTap)
                {
                    ignoreNextTap = false;
                }
                else
                {
                    // A tap while the detail frame is not active does nothing.
                    if (!locationDetailFrameActive)
                    {
                        return;
                    }
                    
                    HideLocationDetailFrame();
                    // The list reopens only when the details were opened from it. Otherwise the
                    // map is left uncovered.
                    if (locationDetailFrameOriginator == LocationDetailOriginator.List)
                    {
                        ShowAtmListFrame();
                    }
                }
            });
        }

        #endregion

        
        #region location detail frame

        public LocationDetailViewModel CreateLocationDetailViewModel(LocationBase location)
        {
            // The previous view model is unsubscribed and disposed before being replaced, so its
            // height changes no longer resize the frame.
            var oldVm = LocationDetailFrame.LocationDetailViewModel;
            if (oldVm != null)
            {
                oldVm.PropertyChanged -= LocationDetailFrame_LocationDetailViewModel_PropertyChanged;
                oldVm.Dispose();
            }

            LocationDetailViewModel vm = null;
            // The detail view model type follows the location's runtime type, and all four get the
            // same supporting inputs. Any other type throws NotImplementedException with that
            // type's name.
            switch (location)
            {
                case Atm atm:
                    vm = new AtmDetailViewModel(atm, userLastPosition, MainMap.UserHeading, settingsViewModel, App.FavouriteLocations, locationImageResolver);
                    break;
                case PostOffice po:
                    vm = new PostOfficeDetailViewModel(po, userLastPosition, MainMap.UserHeading, settingsViewModel, App.FavouriteLocations, locationImageResolver);
                    break;
                case BankingHubs bh:
                    vm = new BankingHubsDetailViewModel(bh, userLastPosition, MainMap.UserHeading, settingsViewModel, App.FavouriteLocations, locationImageResolver);
                    break;
                case JalmelioCashbackPoint cbp:
                    vm = new JalmelioCashbackPointDetailViewModel(cbp, userLastPosition, MainMap.UserHeading, settingsViewModel, App.FavouriteLocations, locationImageResolver);
                    break;
                default:
                    throw new NotImplementedException(location.GetType().Name);
            }
            
            // Height changes on the new view model resize the detail frame through the handler
            // below.
            vm.PropertyChanged += LocationDetailFrame_LocationDetailViewModel_PropertyChanged;

            // attach swipe gesture to the model
            vm.ContentGestureRecognizers.Add(BuildLocationDetailPanGestureRecognizer(vm));
            
            // All detail view models share the same command instances, created by
            // CreateLocationDetailCommands. If that method has not run, these are whatever the
            // fields hold.
            vm.CloseCommand = locationDetailHeadingTappedCommand;
            vm.FavouritesButtonClickCommand = locationDetailFavouriteTappedCommand;
            vm.DirectionsButtonClickCommand = locationDetailDirectionsTappedCommand;
            vm.FeedbackButtonClickCommand = locationDetailFeedbackTappedCommand;
            
            return vm;
        }

        private void LocationDetailFrame_LocationDetailViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only Height changes trigger a re-layout of the detail frame. All other property
                // changes are ignored.
                case nameof(LocationDetailViewModel.Height):
                    LocationDetailFrame_SizeChanged();
                    break;
            }
        }

        #endregion
    }
}
