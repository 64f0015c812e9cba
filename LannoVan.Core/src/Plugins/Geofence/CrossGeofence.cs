/*
 * Runs geofencing from positions. Regions registered through CrossGeofence.Current are checked
 * against each position the geolocator reports, and Entered, Stayed and Exited transitions go to
 * the one listener that Initialize registered. Regions, entry times and stayed marks are shared
 * between the Start/StopMonitoring callers and the position callback, and one lock guards them.
 * Listener calls are made outside that lock. Every listener call is skipped while no listener is
 * set, so Initialize belongs before monitoring starts.
 */
using System;
using System.Collections.Generic;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using LannoVan.Core.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace LannoVan.Core.Plugins.Geofence
{
    /// <summary>
    /// A circle to watch, identified by Id; Radius is in metres.
    /// </summary>
    public class GeofenceCircularRegion
    {
        /// <summary>
        /// Nothing is checked here; Radius is compared with a distance in metres, and a point
        /// exactly on the radius counts as inside.
        /// </summary>
        public GeofenceCircularRegion(string id, double latitude, double longitude, double radius)
        {
            Id = id;
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
        }

        public string Id { get; }

        public double Latitude { get; }

        public double Longitude { get; }

        public double Radius { get; }

        public override string ToString() => $"{Id} ({Latitude}, {Longitude}) {Radius} m";
    }

    /// <summary>
    /// Lat/long here are those of the position that caused the transition, not the region's centre.
    /// </summary>
    public class GeofenceResult
    {
        public string RegionId { get; set; }

        public GeofenceTransition Transition { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => $"{Transition} {RegionId} at ({Latitude}, {Longitude})";
    }

    /// <summary>
    /// CheckPosition fills only Date, Latitude and Longitude, so Accuracy stays 0; Date is UTC when
    /// it comes from the geolocator's event.
    /// </summary>
    public class GeofenceLocation
    {
        public DateTime Date { get; set; }

        public double Accuracy { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// OnAppStarted comes from Initialize. OnMonitoringStarted follows every StartMonitoring, and
    /// OnMonitoringStopped(id) follows each id passed to StopMonitoring. The parameterless
    /// OnMonitoringStopped fires when the last region goes. OnError carries a GeolocationException
    /// message, and OnLocationChanged precedes each position's transitions.
    /// </summary>
    public interface IGeofenceListener
    {
        void OnMonitoringStarted(string identifier);

        void OnMonitoringStopped();

        void OnMonitoringStopped(string identifier);

        void OnRegionStateChanged(GeofenceResult result);

        void OnError(string error);

        void OnAppStarted();

        void OnLocationChanged(GeofenceLocation location);
    }

    public interface IGeofence
    {
        IReadOnlyDictionary<string, GeofenceCircularRegion> Regions { get; }

        bool IsMonitoring { get; }

        void StartMonitoring(GeofenceCircularRegion region);

        void StopMonitoring(string regionIdentifier);

        void StopMonitoring(IList<string> regionIdentifiers);

        void IsLocationEnabled(Action<bool> returnAction);
    }

    public static class CrossGeofence
    {
        /// <summary>
        /// Lazy gives one shared implementation, built over CrossGeolocator.Current on the first
        /// read of Current.
        /// </summary>
        static readonly Lazy<GeofenceImplementation> implementation =
            new Lazy<GeofenceImplementation>(() => new GeofenceImplementation(CrossGeolocator.Current));

        /// <summary>
        /// Whether the plugin may prompt for location permission on its own; it never does here.
        /// </summary>
        public static bool RequestLocationPermission { get; set; }

        public static IGeofence Current => implementation.Value;

        /// <summary>
        /// Null until Initialize runs; each Initialize call replaces the previous listener.
        /// </summary>
        internal static IGeofenceListener GeofenceListener { get; private set; }

        /// <summary>
        /// Registers a new listener of the type to hear every transition, then tells it the app
        /// started.
        /// </summary>
        public static void Initialize<T>() where T : IGeofenceListener, new()
        {
            GeofenceListener = new T();
            GeofenceListener.OnAppStarted();
        }
    }

    /// <summary>
    /// Follows the geolocator's positions and reports, for each region, Entered on coming within
    /// its radius, Stayed once still inside StayedDelay later, and Exited on leaving it.
    /// </summary>
    public class GeofenceImplementation : IGeofence
    {
        /// <summary>
        /// Stayed is checked only when a position arrives, so it is reported on the first position
        /// at least this long after entry, not by a timer.
        /// </summary>
        public static readonly TimeSpan StayedDelay = TimeSpan.FromMinutes(2);

        readonly IGeolocator geolocator;
        /// <summary>
        /// Keyed by region Id; registering an Id again replaces the earlier region.
        /// </summary>
        readonly Dictionary<string, GeofenceCircularRegion> regions = new Dictionary<string, GeofenceCircularRegion>();
        // When each region was entered, for the regions the last position lies in.
        readonly Dictionary<string, DateTime> enteredAt = new Dictionary<string, DateTime>();
        /// <summary>
        /// Holds the ids already reported as Stayed in their current visit, so Stayed fires at most
        /// once per visit.
        /// </summary>
        readonly HashSet<string> stayedReported = new HashSet<string>();
        readonly object gate = new object();

        public GeofenceImplementation(IGeolocator geolocator)
        {
            this.geolocator = geolocator;
        }

        public IReadOnlyDictionary<string, GeofenceCircularRegion> Regions
        {
            get
            {
                lock (gate)
                {
                    // A copy, so callers can enumerate it without holding the lock while
                    // monitoring changes.
                    return new Dictionary<string, GeofenceCircularRegion>(regions);
                }
            }
        }

        public bool IsMonitoring
        {
            get
            {
                lock (gate)
                {
                    return regions.Count > 0;
                }
            }
        }

        public void StartMonitoring(GeofenceCircularRegion region)
        {
            bool first;
            lock (gate)
            {
                // Only going from zero regions to one subscribes to PositionChanged, so the
                // handler is attached once while any region is monitored.
                first = regions.Count == 0;
                regions[region.Id] = region;
                // Re-registering a region forgets whether the device was inside it, so the next
                // position inside reports Entered again.
                enteredAt.Remove(region.Id);
                stayedReported.Remove(region.Id);
            }
            if (first)
            {
                geolocator.PositionChanged += OnPositionChanged;
                try
                {
                    // If the geolocator is already listening, only the handler is added. Otherwise
                    // it starts with a 10 second interval, 0 metre minimum distance and background
                    // updates that don't pause.
                    if (!geolocator.IsListening)
                    {
                        geolocator.StartListeningAsync(TimeSpan.FromSeconds(10), 0, false, new ListenerSettings
                        {
                            AllowBackgroundUpdates = true,
                            PauseLocationUpdatesAutomatically = false
                        });
                    }
                }
                catch (GeolocationException ex)
                {
                    CrossGeofence.GeofenceListener?.OnError(ex.Message);
                }
            }
            // Sent for every call, including a re-registered Id.
            CrossGeofence.GeofenceListener?.OnMonitoringStarted(region.Id);
        }

        public void StopMonitoring(string regionIdentifier)
        {
            StopMonitoring(new[] { regionIdentifier });
        }

        public void StopMonitoring(IList<string> regionIdentifiers)
        {
            bool last;
            lock (gate)
            {
                // wasMonitoring keeps the last-region event from firing when nothing was
                // monitored. Regions {A} with [A, B] removed gives last = true; no regions with
                // [A] removed gives false. The per-id event still fires for each id passed, known
                // or not.
                var wasMonitoring = regions.Count > 0;
                foreach (var id in regionIdentifiers)
                {
                    regions.Remove(id);
                    enteredAt.Remove(id);
                    stayedReported.Remove(id);
                }
                last = wasMonitoring && regions.Count == 0;
            }
            foreach (var id in regionIdentifiers)
            {
                CrossGeofence.GeofenceListener?.OnMonitoringStopped(id);
            }
            if (last)
            {
                // Only this handler is detached; the geolocator is not told to stop listening.
                geolocator.PositionChanged -= OnPositionChanged;
                CrossGeofence.GeofenceListener?.OnMonitoringStopped();
            }
        }

        public void IsLocationEnabled(Action<bool> returnAction)
        {
            // The answer is passed back at once, on the calling thread.
            returnAction(geolocator.IsGeolocationEnabled);
        }

        void OnPositionChanged(object sender, PositionEventArgs e)
        {
            // Uses UTC, so entry times and the Stayed delay are measured in UTC.
            CheckPosition(e.Position.Latitude, e.Position.Longitude, DateTime.UtcNow);
        }

        /// <summary>
        /// Reports the transitions that a position at the given time makes for every region.
        /// </summary>
        public void CheckPosition(double latitude, double longitude, DateTime now)
        {
            // Read once so that every call for this position goes to the same listener, even if
            // Initialize replaces it meanwhile.
            var listener = CrossGeofence.GeofenceListener;
            listener?.OnLocationChanged(new GeofenceLocation { Date = now, Latitude = latitude, Longitude = longitude });

            var transitions = new List<GeofenceResult>();
            lock (gate)
            {
                foreach (var region in regions.Values)
                {
                    var inside = new Position(latitude, longitude).DistanceFrom(new Position(region.Latitude, region.Longitude)).Meters <= region.Radius;
                    // A region counts as inside exactly while it has an entry time.
                    var wasInside = enteredAt.TryGetValue(region.Id, out var entered);
                    GeofenceTransition? transition = null;
                    if (inside && !wasInside)
                    {
                        enteredAt[region.Id] = now;
                        transition = GeofenceTransition.Entered;
                    }
                    else if (inside && now - entered >= StayedDelay && stayedReported.Add(region.Id))
                    {
                        transition = GeofenceTransition.Stayed;
                    }
                    else if (!inside && wasInside)
                    {
                        // Clearing both marks lets a later return report Entered and, again,
                        // Stayed.
                        enteredAt.Remove(region.Id);
                        stayedReported.Remove(region.Id);
                        transition = GeofenceTransition.Exited;
                    }

                    if (transition.HasValue)
                    {
                        transitions.Add(new GeofenceResult { RegionId = region.Id, Transition = transition.Value, Latitude = latitude, Longitude = longitude });
                    }
                }
            }

            // Sent outside the lock so a listener can call Start or StopMonitoring without
            // changing the dictionary that the loop above enumerates.
            foreach (var result in transitions)
            {
                listener?.OnRegionStateChanged(result);
            }
        }
    }
}
