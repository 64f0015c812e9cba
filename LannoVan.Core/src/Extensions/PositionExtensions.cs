/*
 * Converts a Geolocator plugin position or a Xamarin.Essentials location into a Xamarin.Forms.Maps
 * position. Only latitude and longitude are copied; every other field of the source is dropped.
 */
using geolocator = Plugin.Geolocator.Abstractions;
using Xamarin.Forms.Maps;
using essentials = Xamarin.Essentials;

namespace LannoVan.Core.Extensions
{
    public static class PositionExtensions
    {
        public static Xamarin.Forms.Maps.Position ToXamarinMapsPosition(this geolocator.Position geolocationPosition)
        {
            return new Xamarin.Forms.Maps.Position(geolocationPosition.Latitude, geolocationPosition.Longitude);
        }

        public static Xamarin.Forms.Maps.Position ToXamarinMapsPosition(this essentials.Location geolocationPosition)
        {
            return new Xamarin.Forms.Maps.Position(geolocationPosition.Latitude, geolocationPosition.Longitude);
        }
    }
}
