using System;
using System.Collections.Generic;
using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.Database
{
    /// <summary>
    /// Two locations count as the same when their Identity values match; no other fields are
    /// compared.
    /// </summary>
    class LocationEqualityComparer : IEqualityComparer<LocationBase>
    {
        public bool Equals(LocationBase x, LocationBase y)
        {

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) && Object.ReferenceEquals(y, null))
                return true;

            if (Object.ReferenceEquals(x, null))
                return false;

            if (Object.ReferenceEquals(y, null))
                return false;

            //Check whether the locations' identities are equal.
            return x.Identity == y.Identity;

        }

        /// <summary>
        /// Hashes only Identity, so locations that Equals treats as the same share a hash.
        /// </summary>
        public int GetHashCode(LocationBase obj)
        {
            //Calculate the hash code for the location.
            return obj.Identity.GetHashCode();
        }
    }
}
