/*
 * Receives callbacks from the geofence plugin. Most of them only log. OnRegionStateChanged acts
 * only while the app is in the background or not yet created, and only on Entered or Stayed
 * transitions. It parses the region id into a LocationIdentity and finds the matching favourite. A
 * matching favourite gets a notification when 24 hours have passed since the last one for it; a
 * region without a matching favourite is stopped. The last-notified time is read from and written
 * back to App.FavouriteLocations.
 */
using LannoVan.Api.ValueObjects;
using LannoVan.Database;
using LannoVan.Metrics;
using LannoVan.Notifications;
using Plugin.Geofence;
using System;
using System.Linq;
using XLabs.Ioc;

namespace LannoVan.Geofence
{
	public class CrossGeofenceListener : IGeofenceListener
	{
		/// <summary>
		/// Per-location throttle: a favourite is notified at most once within this span.
		/// </summary>
		public static readonly TimeSpan MinimumTimeBetweenNotifications = new TimeSpan(24, 0, 0);

		public void OnMonitoringStarted(string region)
		{
			DebugHelpers.L("{0} - Monitoring started in region: {1}", nameof(CrossGeofence), region);
		}

		public void OnMonitoringStopped()
		{
			DebugHelpers.L("{0} - {1}", nameof(CrossGeofence), "Monitoring stopped for all regions");
		}

		public void OnMonitoringStopped(string identifier)
		{
			DebugHelpers.L("{0} - {1}: {2}", nameof(CrossGeofence), "Monitoring stopped in region", identifier);
		}

		public void OnError(string error)
		{
			DebugHelpers.L("{0} - {1}: {2}", nameof(CrossGeofence), "Error", error);
		}

		public void OnAppStarted()
		{
			DebugHelpers.L("{0} - {1}", nameof(CrossGeofence), "App started");
		}

		/// <summary>
		/// Async void, so the plugin cannot await it. Work after the first await may finish after
		/// the plugin considers the callback handled.
		/// </summary>
		public async void OnRegionStateChanged(GeofenceResult result)
		{
			DebugHelpers.L("Region state changed for: " + result.RegionId);
			DebugHelpers.L("{0} - {1}", nameof(CrossGeofence), result);
			DebugHelpers.L($"OnRegionStateChanged 1, {App.Current == null}");
			// A null App.Current is treated as background, so callbacks arriving before the app
			// object exists are still processed.
			if (App.Current != null && !App.Current.InBackground)
			{
				DebugHelpers.L("CrossGeofenceListener is not processing regionstatechanged notification - app is in foreground");
				return;
			}
			DebugHelpers.L("OnRegionStateChanged 2");

			switch (result.Transition)
			{
				case GeofenceTransition.Entered:
				case GeofenceTransition.Stayed:
					break;

				default:
					// Exited gets its own message; any other unexpected transition is logged with
					// its name.
					var msg = (result.Transition == GeofenceTransition.Exited) ? "Left the geofence location" : $"Geofence unplanned transition happened: {result.Transition} for";
					DebugHelpers.L(msg + ": " + result.RegionId);
					return;
			}


			// Region ids must parse as a LocationIdentity. Any other id is stopped on a
			// best-effort basis and logged; nothing is thrown from this async void method.
			if (!LocationIdentity.TryParse(result.RegionId, out LocationIdentity locationIdentity))
			{
				try
				{
					CrossGeofence.Current.StopMonitoring(result.RegionId);
				}
				catch (Exception e)
				{
					DebugHelpers.L($"Didn't remove unknown geofence due to {e.GetType()} {e.Message}");
				}
				DebugHelpers.L($"Geofence {result.RegionId} was not a location identity known to the app");
				return;
			}
			DebugHelpers.L($"OnRegionStateChanged 3, {App.FavouriteLocations == null}");
			// Null if the favourites list is missing or holds no location with this identity; both
			// cases stop monitoring below.
			var location = App.FavouriteLocations?.FirstOrDefault(a => a.Identity == locationIdentity);

			DebugHelpers.L("OnRegionStateChanged 4");
			// Recorded for every parsed entry, before it is known whether the location is still a
			// favourite.
			MetricExtensions.Track(Events.Geofence_Entered, new System.Collections.Generic.Dictionary<string, string> { { "Identity", locationIdentity } });
			if (location == null)
			{
				DebugHelpers.L($"OnRegionStateChanged 5b, {App.GeofenceService == null}");
				// The region no longer matches a favourite, so monitoring stops and it does not
				// fire again.
				App.GeofenceService?.StopMonitoring(result.RegionId);
				DebugHelpers.L("OnRegionStateChanged 5c");
				return;
			}

			DebugHelpers.L($"OnRegionStateChanged 5a, {App.Database == null}");

			DebugHelpers.L("OnRegionStateChanged 6");

			// FavouriteLocations is known to be non-null here, because a non-null location could
			// only come from it. After ConfigureAwait(false), the rest may run off the UI thread.
			DateTime? lastNotifiedDateTime = await App.FavouriteLocations.GetLastNotifiedDateTimeForLocation(location).ConfigureAwait(false);
			DebugHelpers.L($"OnRegionStateChanged 7, {!lastNotifiedDateTime.HasValue}");
			// With no earlier record, the gap is set equal to the minimum, so the first entry
			// always notifies. Example: last notified 23 h ago skips the notification; 25 h ago
			// notifies.
			var gapSinceLastNotification = lastNotifiedDateTime.HasValue ? DateTime.UtcNow - lastNotifiedDateTime.Value : MinimumTimeBetweenNotifications;
			DebugHelpers.L("OnRegionStateChanged 8, " + gapSinceLastNotification.ToString());

			if (gapSinceLastNotification >= MinimumTimeBetweenNotifications)
			{
				DebugHelpers.L($"OnRegionStateChanged 9, {Resolver.Resolve<INearbyLocationNotificationFactory>()}");
				Resolver.Resolve<INearbyLocationNotificationFactory>().DisplayNotification(new NearbyLocationNotification(location));
				MetricExtensions.Track(Events.Geofence_Notified, new System.Collections.Generic.Dictionary<string, string> { { "Identity", location.Identity } });
				DebugHelpers.L("OnRegionStateChanged 10");
				// The timestamp is written only after display and tracking succeed; if either
				// throws, the next entry tries again.
				await App.FavouriteLocations.SetLastNotifiedDateTimeForLocation(location).ConfigureAwait(false);
			}

			DebugHelpers.L("OnRegionStateChanged 11");
		}

		public void OnLocationChanged(GeofenceLocation location)
		{
			DebugHelpers.L($"{nameof(CrossGeofence)} - Location Date: {location.Date} Accuracy: {location.Accuracy} Lat:{location.Latitude}, Lng: {location.Longitude}");
		}
	}
}
