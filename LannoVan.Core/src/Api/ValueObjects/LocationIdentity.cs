/*
 * Identifies a location by a type and an id, with value equality, a "type/id" string form and
 * parsing back from it.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace LannoVan.Core.Api.ValueObjects
{
    public struct LocationIdentity : IEquatable<LocationIdentity>
    {
        public string Type { get; }

        public string Id { get; }

        public LocationIdentity(string type, string id)
        {
            Type = type;
            Id = id;
        }

        public static bool TryParse(string @string, out LocationIdentity identity)
        {
            var tokens = @string.Split('/');

            // A string without "/" yields one token and fails, leaving the default identity with
            // null Type and Id.
            if (tokens.Length < 2)
            {
                // invalid identity
                identity = default(LocationIdentity);
                return false;
            }

            // Only the first "/" separates type from id; later segments are rejoined with ":", so
            // "atm/12/3" gives Type "atm" and Id "12:3", which ToString writes as "atm/12:3".
            identity = new LocationIdentity(
                type: tokens[0],
                id: string.Join(":", tokens.Skip(1).ToArray()));

            return true;
        }

        public override string ToString() => Type + "/" + Id;

        public bool Equals(LocationIdentity other)
        {
            return string.Equals(Type, other.Type) && string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is LocationIdentity && Equals((LocationIdentity) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before XOR mixes both hashes; unchecked lets overflow wrap.
                return (Type.GetHashCode()*397) ^ Id.GetHashCode();
            }
        }

        public static bool operator ==(LocationIdentity left, LocationIdentity right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(LocationIdentity left, LocationIdentity right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Lets an identity pass where a string is expected, as "type/id".
        /// </summary>
        public static implicit operator string(LocationIdentity l) => l.ToString();
    }
}
