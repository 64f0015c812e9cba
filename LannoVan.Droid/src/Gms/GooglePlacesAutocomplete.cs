/*
 * Debounces place searches: each non-blank SearchQuery restarts a 300 ms one-shot timer, and only
 * when it fires is OnSearchPredictionsRequested raised and a blocking Places autocomplete call
 * made on a timer thread. Results reach listeners as prediction descriptions through
 * OnSearchPredictionsReceived, while a blank query clears them at once. The
 * requestCancellationTokenSource field is shared by the setter and SendRequest, so a request still
 * in flight when the query is cleared or another request starts has its result dropped.
 */
using Android.Gms.Maps.Model;
using LannoVan.Droid.Gms.Services;
using LannoVan.Droid.Gms.Services.Models;
using LannoVan.Core.Maps;
using System;
using System.Threading;
using System.Timers;
using Xamarin.Forms.Maps;

namespace LannoVan.Droid.Gms
{
    public class GooglePlacesAutocomplete : ILocationAutocompleter
    {
        /// <summary>
        /// Pause, in milliseconds, that the user must leave between edits before a search is sent.
        /// </summary>
        private static readonly double RateLimitInterval = 300; // ms

        private readonly System.Timers.Timer rateLimitingTimer;
        private LatLngBounds LimitingBounds;
        private CancellationTokenSource requestCancellationTokenSource = null;
        private string searchQuery;
        private IGoogleMapsApiService googleMapsApi = new GoogleMapsApiService();

        public GooglePlacesAutocomplete()
        {
            rateLimitingTimer = new System.Timers.Timer();
            rateLimitingTimer.Interval = RateLimitInterval;
            // One-shot, so a single burst of typing sends one request rather than one every 300
            // ms.
            rateLimitingTimer.AutoReset = false;
            rateLimitingTimer.Enabled = false;
            rateLimitingTimer.Elapsed += (object source, ElapsedEventArgs ev) =>
            {
                OnSearchPredictionsRequested.Invoke(this, new EventArgs());
                SendRequest();
            };
        }

        public event EventHandler<LocationAutocompleteEventArgs> OnSearchPredictionsReceived;
        public event EventHandler OnSearchPredictionsRequested;

        public MapSpan LimitToRegion
        {
            set
            {
                if (value == null)
                {
                    LimitingBounds = null;
                }
                else
                {
                    // Turns the span's centre and extent into south-west and north-east corners;
                    // for example, centre (51.5, -0.1) with 0.2 by 0.4 degrees gives (51.4, -0.3)
                    // to (51.6, 0.1).
                    LimitingBounds = new LatLngBounds(
                        new LatLng(value.Center.Latitude - value.LatitudeDegrees / 2, value.Center.Longitude - value.LongitudeDegrees / 2),
                        new LatLng(value.Center.Latitude + value.LatitudeDegrees / 2, value.Center.Longitude + value.LongitudeDegrees / 2)
                    );
                }
            }
        }

        public string SearchQuery
        {
            get
            {
                return searchQuery;
            }
            set
            {
                searchQuery = value;
                if (string.IsNullOrWhiteSpace(searchQuery))
                {
                    // An empty or blank query clears the predictions at once, with no network
                    // call, and a request still running is dropped.
                    requestCancellationTokenSource?.Cancel();
                    SearchPredictionsReceived(new LocationAutocompleteEventArgs());

                    // Just stop the timer if there isn't search query
                    rateLimitingTimer.Stop();
                }
                else
                {
                    // Apply rate limiting, restart the timer
                    rateLimitingTimer.Enabled = true;
                    // Resetting the interval and starting again pushes the deadline back, so edits
                    // at 0, 100 and 200 ms send one request at about 500 ms.
                    rateLimitingTimer.Interval = RateLimitInterval;
                    rateLimitingTimer.Start();
                }
            }
        }

        public void SendRequest()
        {
            if (requestCancellationTokenSource != null && !requestCancellationTokenSource.IsCancellationRequested)
            {
                // Well, we were already running a thread...
                requestCancellationTokenSource.Cancel();
            }
            // The local copy keeps the check below tied to this request even after a later call
            // replaces the field.
            var requestCancellationToken = requestCancellationTokenSource = new CancellationTokenSource();

            // Blocks until the HTTP call finishes; a null result, such as when there is no key or
            // the reply is not a success, publishes nothing.
            GooglePlaceAutoCompleteResult result = googleMapsApi.GetPlaces(searchQuery);
            if (result != null && !requestCancellationToken.IsCancellationRequested)
            {
                LocationAutocompleteEventArgs ev = new LocationAutocompleteEventArgs();
                foreach (var prediction in result.AutoCompletePlaces)
                {
                    ev.Results.Add(prediction.Description);
                }

                SearchPredictionsReceived(ev);
            }
        }

        public void SearchPredictionsReceived(LocationAutocompleteEventArgs ev)
        {
            OnSearchPredictionsReceived?.Invoke(this, ev);
        }

        public void SearchPredictionsRequested(EventArgs ev)
        {
            OnSearchPredictionsRequested?.Invoke(this, ev);
        }
    }
}
