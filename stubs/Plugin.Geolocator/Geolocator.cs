// Stand-in for Plugin.Geolocator on Android (not served here): while listening, the locator reports
// the Android stand-in's device location, and again each time the device moves.
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }

        public bool PauseLocationUpdatesAutomatically { get; set; } = true;
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position ?? throw new ArgumentNullException(nameof(position));
        }

        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        bool IsListening { get; }

        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionErrorEventArgs> PositionError;

        event EventHandler<PositionEventArgs> PositionChanged;

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);

        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> implementation = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

        public static IGeolocator Current => implementation.Value;
    }

    public class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        /// <summary>
        /// Always true here; the plugin checks whether a location provider is enabled.
        /// </summary>
        public bool IsGeolocationEnabled => true;

        /// <summary>
        /// Never raised by this stub, unlike the plugin, which reports provider and permission
        /// failures through it.
        /// </summary>
        public event EventHandler<PositionErrorEventArgs> PositionError;

        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// minimumTime, minimumDistance, includeHeading and listenerSettings are ignored, so every
        /// device move is reported.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            if (!DeviceState.LocationWhenInUseGranted)
            {
                throw new GeolocationException(GeolocationError.Unauthorized);
            }
            // A second start returns false here; the plugin throws InvalidOperationException when
            // already listening.
            if (IsListening)
            {
                return Task.FromResult(false);
            }
            IsListening = true;
            DeviceState.LocationChanged += OnDeviceLocationChanged;
            OnDeviceLocationChanged();
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            if (!IsListening)
            {
                return Task.FromResult(true);
            }
            IsListening = false;
            DeviceState.LocationChanged -= OnDeviceLocationChanged;
            return Task.FromResult(true);
        }

        /// <summary>Reports the device's location on the main thread, as Android's location callbacks come.</summary>
        void OnDeviceLocationChanged()
        {
            var location = DeviceState.Location;
            if (location.HasValue)
            {
                Looper.MainLooper.Post(() =>
                {
                    if (IsListening)
                    {
                        PositionChanged?.Invoke(this, new PositionEventArgs(new Position(location.Value.Latitude, location.Value.Longitude)));
                    }
                });
            }
        }
    }
}
