/*
 * Computes great-circle distances between map positions with the haversine formula on a spherical
 * Earth.
 */
using System;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.Maps
{
    public static class PositionExtensions
    {
        /// <summary>
        /// Calculate the distance between two points.
        /// </summary>
        /// <param name="position1"></param>
        /// <param name="position2"></param>
        /// <returns></returns>
        public static Distance DistanceFrom(this Position position1, Position position2)
        {
            double R = 6371000; // Earth’s mean radius in meters
            double dLat = (position2.Latitude - position1.Latitude).ToRadians();
            double lat1 = position1.Latitude.ToRadians();
            double lat2 = position2.Latitude.ToRadians();
            double dLon = (position2.Longitude - position1.Longitude).ToRadians();

            // a is the haversine of the central angle; c converts it to the angle in radians.
            // Example: two points 1° of latitude apart give dLat ≈ 0.017453, a ≈ 7.6e-5, c ≈
            // 0.017453 and d ≈ 111,195 m.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double d = R * c; // in metres
            return Distance.FromMeters(d);
        }

        private static double ToRadians(this double number)
        {
            // Degrees to radians, e.g. 180 becomes π.
            return number / 180.0 * Math.PI;
        }
    }
}
