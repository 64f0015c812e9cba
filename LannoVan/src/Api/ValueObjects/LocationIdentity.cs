/*
 * Value pair of a location's Type and Id. It compares equal by both strings, prints as "Type/Id"
 * and converts implicitly to that string.
 */
using System;
using System.Linq;

namespace LannoVan.Api.ValueObjects
{
  public struct LocationIdentity: IEquatable<LocationIdentity>
  {
    public string Type { get; }

    public string Id { get; }

    public LocationIdentity(string type, string id)
    {
      this.Type = type;
      this.Id = id;
    }

    public static bool TryParse(string @string, out LocationIdentity identity)
    {
      // Fewer than two '/'-separated parts fails and returns the default value; for example,
      // "ATM/123" gives Type "ATM" and Id "123".
      var parts = @string.Split('/');

      if (parts.Length < 2)
      {
        identity = default(LocationIdentity);
        return false;
      }

      identity = new LocationIdentity(parts[0], string.Join(":", parts.Skip(1).ToArray()));
      return true;
    }

    public override string ToString()
    {
      return $"{this.Type}/{this.Id}";
    }

    public bool Equals(LocationIdentity other)
    {
      // string.Equals compares by content and treats two nulls as equal.
      return string.Equals(this.Type, other.Type) && string.Equals(this.Id, other.Id);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;

      // Only a boxed LocationIdentity can match; a string such as "ATM/1" is not equal, even
      // though the struct converts to it.
      return obj is LocationIdentity && Equals((LocationIdentity)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // unchecked lets the multiply wrap instead of throwing in a checked build. Scaling Type's
        // hash before the XOR keeps swapped Type and Id values from hashing alike.
        return (this.Type.GetHashCode() * 397) ^ this.Id.GetHashCode();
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

    public static implicit operator string(LocationIdentity l)
    {
      return l.ToString();
    }
  }
}
