using System;
using System.Collections.Generic;

using LannoVan.Core.Api.Entities;
using LannoVan.Core.Maps;

using Xamarin.Forms.Maps;

namespace LannoVan.Core.ViewModels
{
    /// <summary>
    /// Compares <see cref="LocationBase"/> implementations based on the distance from the specified origin.
    /// </summary>
    class LocationDistanceComparer : IComparer<LocationBase>
    {
        readonly Position originPosition;

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="fromPosition">The position of location to determine the distance from.</param>
        public LocationDistanceComparer(Position fromPosition)
        {
            this.originPosition = fromPosition;
        }

        /// <summary>
        /// Nulls sort before any location; two locations with the same Identity compare equal
        /// whatever their coordinates.
        /// </summary>
        public int Compare(LocationBase x, LocationBase y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x is null) return -1;
            if (y is null) return 1;

            // Checked before computing distances so the same place loaded twice never orders
            // differently from itself.
            if (x.Identity == y.Identity) return 0;

            var distanceX = Position(x).DistanceFrom(originPosition);
            var distanceY = Position(y).DistanceFrom(originPosition);

            // Different locations at equal distances are ordered by identity, so that only the
            // same location compares as 0.
            var byDistance = distanceX.Meters.CompareTo(distanceY.Meters);
            return byDistance != 0 ? byDistance : string.CompareOrdinal(x.Identity, y.Identity);
        }

        Position Position(LocationBase location) => new Position(location.Latitude, location.Longitude);
    }
}
