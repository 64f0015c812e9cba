// Stand-in for the Xamarin.Forms.Maps package (not served here): the position, distance and span
// arithmetic, the Map view and the Geocoder, with only the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override bool Equals(object obj) => obj is Position other && this == other;

        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();

        public static bool operator ==(Position left, Position right) =>
            left.Latitude == right.Latitude && left.Longitude == right.Longitude;

        public static bool operator !=(Position left, Position right) => !(left == right);

        public override string ToString() => $"{Latitude},{Longitude}";
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Miles => Meters / MetersPerMile;

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    public sealed class MapSpan
    {
        // Mean radius of the earth, and the length of one degree of latitude along it.
        internal const double EarthRadiusKm = 6371.0;
        const double KmPerDegreeLatitude = EarthRadiusKm * Math.PI / 180.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// A span reaching radius from center in each direction; the longitude span widens with
        /// latitude as the meridians close in.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / KmPerDegreeLatitude;
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180.0);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        /// <summary>
        /// The same span with its north edge at most north and its south edge at least south.
        /// </summary>
        public MapSpan ClampLatitude(double north, double south)
        {
            var top = Math.Min(Center.Latitude + LatitudeDegrees / 2, north);
            var bottom = Math.Max(Center.Latitude - LatitudeDegrees / 2, south);
            return new MapSpan(new Position((top + bottom) / 2, Center.Longitude), top - bottom, LongitudeDegrees);
        }
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), default(bool));

        MapSpan visibleRegion;

        public Map(MapSpan region)
        {
            LastMoveToRegion = region;
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        /// <summary>The last span asked for, which a renderer shows first.</summary>
        public MapSpan LastMoveToRegion { get; private set; }

        /// <summary>The span the map shows; set by the platform's renderer.</summary>
        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            internal set
            {
                if (visibleRegion == value)
                {
                    return;
                }
                OnPropertyChanging();
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            MessagingCenter.Send(this, "MapMoveToRegion", mapSpan);
        }
    }

    public class Geocoder
    {
        /// <summary>The platform's address lookup, handed in when the platform starts.</summary>
        public static Func<string, Task<IEnumerable<Position>>> GetPositionsForAddressAsyncFunc { get; set; }

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (GetPositionsForAddressAsyncFunc == null)
            {
                throw new InvalidOperationException("No geocoder: the platform was not initialised.");
            }
            return GetPositionsForAddressAsyncFunc(address);
        }
    }
}
