/*
 * Receives callbacks from the geofence plugin and, except for region state changes, only logs
 * them. When a region is entered or stayed in while the app is in the background, its id is parsed
 * as a location identity and matched against the favourite locations. Ids that fail to parse or
 * match stop being monitored. A matched favourite gets a nearby-location notification through the
 * dependency service, at most once per MinimumTimeBetweenNotifications; the last notification time
 * is read from and written back to App.FavouriteLocations.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using LannoVan.Core.Api.ValueObjects;
using LannoVan.Core.Helpers;
using LannoVan.Core.Notifications;
using LannoVan.Core.Plugins.Geofence;
using LannoVan.Core.Metrics;

namespace LannoVan.Core.Geofence
{
    public class CrossGeofenceListener : IGeofenceListener
    {
        /// <summary>
        /// Used by OnRegionStateChanged: a favourite is notified again only once at least 24 hours
        /// have passed since its recorded last notification.
        /// </summary>
        public static readonly TimeSpan MinimumTimeBetweenNotifications = TimeSpan.FromHours(24);

        public void OnMonitoringStarted(string region)
        {
            DebugHelpers.L("{0} - Monitoring started in region: {1}", "CrossGeofence", region);
        }

        public void OnMonitoringStopped()
        {
            DebugHelpers.L("{0} - {1}", "CrossGeofence", "Monitoring stopped for all regions");
        }

        public void OnMonitoringStopped(string identifier)
        {
            DebugHelpers.L("{0} - {1}: {2}", "CrossGeofence", "Monitoring stopped in region", identifier);
        }

        public void OnError(string error)
        {
            DebugHelpers.L("{0} - {1}: {2}", "CrossGeofence", "Error", error);
        }

        public void OnAppStarted()
        {
            DebugHelpers.L("{0} - {1}", "CrossGeofence", "App started");
        }

        /// <summary>
        /// Because this is async void, the plugin's call returns at the first await and the rest of
        /// the handler continues asynchronously. Nothing is returned for the caller to wait on.
        /// </summary>
        public async void OnRegionStateChanged(GeofenceResult result)
        {
            DebugHelpers.L("Region state changed for: " + result.RegionId);
            DebugHelpers.L("{0} - {1}", "CrossGeofence", result);

            DebugHelpers.L($"OnRegionStateChanged 1, {App.Current == null}");

            // Only background deliveries are processed, and the event is also handled when
            // App.Current is null. In the foreground the event is dropped after a log line.
            if (App.Current != null && !App.Current.InBackground)
            {
                DebugHelpers.L("CrossGeofenceListener is not processing regionstatechanged notification - app is in foreground");
                return;
            }

            DebugHelpers.L($"OnRegionStateChanged 2");

            switch (result.Transition)
            {
                case GeofenceTransition.Entered:
                // Stayed falls through to Entered, so both transitions share the block below.
                case GeofenceTransition.Stayed:
                    {
                        // Region ids are expected to be LocationIdentity strings. An id that does
                        // not parse stops being monitored and is then logged; nothing is thrown
                        // from this async void handler. A failure to stop is only logged too.
                        if (!LocationIdentity.TryParse(result.RegionId, out LocationIdentity locationIdentity))
                        {
                            try
                            {
                                CrossGeofence.Current.StopMonitoring(result.RegionId);
                            }
                            catch (Exception ex)
                            {
                                DebugHelpers.L($"Didn't remove unknown geofence due to {ex.GetType()} {ex.Message}");
                            }
                            DebugHelpers.L($"Geofence {result.RegionId} was not a location identity known to the app");
                            return;
                        }

                        DebugHelpers.L($"OnRegionStateChanged 3, {App.FavouriteLocations == null}");

                        // If FavouriteLocations is null, location stays null and the region is
                        // treated as unmatched below, so its monitoring stops.
                        var location = App.FavouriteLocations?.FirstOrDefault(a => a.Identity == locationIdentity);

                        DebugHelpers.L("OnRegionStateChanged 4");

                        // The entry is tracked for every parsed identity, before the code checks
                        // whether it belongs to a favourite.
                        Metrics.Events.Geofence_Entered.Track(new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "Identity", locationIdentity }
                        });

                        // A parsed identity with no matching favourite is stopped through
                        // App.GeofenceService, not CrossGeofence.Current as in the unparsed case.
                        // If the service is null, nothing is stopped.
                        if (location == null)
                        {
                            DebugHelpers.L($"OnRegionStateChanged 5b, {App.GeofenceService == null}");
                            App.GeofenceService?.StopMonitoring(result.RegionId);
                            DebugHelpers.L($"OnRegionStateChanged 5c");

                            return;
                        }

                        DebugHelpers.L($"OnRegionStateChanged 5a, {App.Database == null}");

                        DebugHelpers.L("OnRegionStateChanged 6");
                        DateTime? lastNotified = await App.FavouriteLocations.GetLastNotifiedDateTimeForLocation(location).ConfigureAwait(false);

                        DebugHelpers.L($"OnRegionStateChanged 7, {!lastNotified.HasValue}");
                        // No recorded time counts as exactly the minimum interval, so a first
                        // entry always notifies. For example, a last notification 23 hours ago
                        // gives 23h, which is under 24h, so nothing is shown; 25 hours ago gives
                        // 25h and a notification.
                        TimeSpan timeSinceLastNotification = lastNotified.HasValue ? DateTime.UtcNow - lastNotified.Value : MinimumTimeBetweenNotifications;
                        DebugHelpers.L("OnRegionStateChanged 8, " + timeSinceLastNotification);

                        if (timeSinceLastNotification >= MinimumTimeBetweenNotifications)
                        {
                            DebugHelpers.L($"OnRegionStateChanged 9, {DependencyService.Get<INearbyLocationNotificationFactory>()}");
                            DependencyService.Get<INearbyLocationNotificationFactory>()
                                             .DisplayNotification(new NearbyLocationNotification(location));
                            Metrics.Events.Geofence_Notified.Track(new System.Collections.Generic.Dictionary<string, string>
                            {
                                {  "Identity", location.Identity }
                            });
                            DebugHelpers.L("OnRegionStateChanged 10");
                            // The time is stored only after the notification is shown and tracked.
                            // Once it is stored, further entries within 24 hours are suppressed.
                            await App.FavouriteLocations.SetLastNotifiedDateTimeForLocation(location).ConfigureAwait(false);
                        }
                    }

                    DebugHelpers.L("OnRegionStateChanged 11");
                    break;

                default:
                    // Exited and every other transition are only logged. Exited gets a fixed
                    // message, while other transitions put their value into the text.
                    string message = result.Transition == GeofenceTransition.Exited ?
                                     "Left the geofence location" :
                                     "Geofence unplanned transition happened: " + result.Transition + " for";
                    DebugHelpers.L(message + ": " + result.RegionId);
                    break;
            }
        }

        public void OnLocationChanged(GeofenceLocation location)
        {
            DebugHelpers.L(string.Format("{0} - Location Date: {1} Accuracy: {2} Lat:{3}, Lng: {4}",
                           "CrossGeofence", location.Date,
                           location.Accuracy, location.Latitude, location.Longitude));
        }
    }
}
