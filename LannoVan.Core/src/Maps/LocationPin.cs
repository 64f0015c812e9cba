/*
 * Wraps a LocationBase as a map pin whose label, position, accessibility text, image and z-order
 * are all derived from that location on each read, not stored. The image filename and z-index come
 * from the injected resolver. Label and AccessibilityTitle branch on the location's Type string or
 * runtime subtype, with the "ATM_CT" cash-at-the-till case checked before the general ATM case.
 * Equality adds reference identity of the wrapped location to the base Pin comparison.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.Maps
{
    public class LocationPin : Pin
    {
        /// <summary>
        /// Supplies the image filename and z-index for the wrapped location.
        /// </summary>
        private readonly ILocationImageResolver locationImageResolver;

        public LocationPin(LocationBase location, ILocationImageResolver locationImageResolver)
        {
            this.locationImageResolver = locationImageResolver;

            Location = location;
        }

        /// <summary>
        /// Only code in the same assembly can swap the location, and that changes the pin's label,
        /// position and hash.
        /// </summary>
        public LocationBase Location { get; internal set; }

        public override string Label
        {
            get
            {
                // Location types other than "ATM_CT", "Post Office", "Banking Hub" and "Jalmelio
                // Cashback Point" are cast to Atm and throw InvalidCastException if they are not
                // ATMs.
                switch (Location.Type)
                {
                    case var type when type == "ATM_CT":
                        Atm location = (Atm)Location;
                        // Example: WithdrawalCharge 0 gives "(Free to Use)" after the
                        // cash-at-the-till text; any charge above 0, such as 1.50, gives "(Pay to
                        // Use)".
                        return $"{LinkConstants.CashAtTheTill} {(location.WithdrawalCharge > 0 ? "(Pay to Use)" : "(Free to Use)")}";

                    case var type when type == "Post Office":
                        return "Post Office";

                    case var type when type == "Banking Hub":
                        return "Banking Hub";

                    case var type when type == "Jalmelio Cashback Point":
                        return LinkConstants.CashbackPoint;

                    default:
                        return ((Atm)Location).Title;
                }
            }
        }

        /// <summary>
        /// Rebuilt from the location's coordinates on every read, so it follows the location rather
        /// than the value stored through the base bindable property.
        /// </summary>
        public override Position Position => new Position(Location.Latitude, Location.Longitude);

        /// <summary>
        /// Delegates to the resolver on every read; nothing is cached.
        /// </summary>
        public string ImageFilename => locationImageResolver.GetImageFilename(Location);

        public int ZIndex => locationImageResolver.GetZIndex(Location);

        public string AccessibilityTitle
        {
            get
            {
                // Matches on runtime type; the guarded ATM_CT case must stay above the plain Atm
                // case or till services would be described as ordinary ATMs.
                switch(Location)
                {
                    case Atm location when location.Type == "ATM_CT":
                        return $"{(location.WithdrawalCharge > 0 ? "Pay" : "Free")} to use {LinkConstants.CashAtTheTill} on {location.Street}";

                    case Atm location:
                        return $"{location.Title} on {location.Street}";

                    case PostOffice location:
                        return $"{location.LocationName} Post Office on {location.Address1}";

                    case BankingHubs location:
                        return $"{location.LocationName} Banking Hub on {location.Address1}";

                    case JalmelioCashbackPoint location:
                        return $"{location.LocationName} {LinkConstants.CashbackPoint} on {location.Address1}";

                    default:
                        // Any LocationBase subtype not listed here makes the getter throw.
                        throw new System.NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Base equality and hash use Label and Position, both derived from Location; pins are
        /// equal only if they also show the same Location, which the hash includes too.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj) && ReferenceEquals(Location, ((LocationPin)obj).Location);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (base hash * 31) ^ location hash.
            return base.GetHashCode() * 31 ^ Location.GetHashCode();
        }
    }
}
