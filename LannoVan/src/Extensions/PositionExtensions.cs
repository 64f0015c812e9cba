/*
 * Converts positions from the Geolocator plugin and from Xamarin.Essentials into
 * Xamarin.Forms.Maps positions, copying only latitude and longitude. Altitude, accuracy and
 * timestamps are dropped.
 */
using Xamarin.Forms.Maps;

namespace LannoVan.Extensions
{
    public static class PositionExtensions
    {
        public static Position ToXamarinMapsPosition(this Plugin.Geolocator.Abstractions.Position geolocationPosition)
        {
            return new Position(geolocationPosition.Latitude, geolocationPosition.Longitude);
        }

        public static Position ToXamarinMapsPosition(this Xamarin.Essentials.Location geolocationPosition)
        {
            return new Position(geolocationPosition.Latitude, geolocationPosition.Longitude);
        }
    }
}
