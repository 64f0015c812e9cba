/*
 * Provides the bindable base for every location kind, holding coordinates, an id and a type string
 * and deriving an identity from the type and id. Setters raise change notifications only when a
 * value actually differs.
 */
using LannoVan.Core.Api.ValueObjects;
using System.Diagnostics;
using Xamarin.Forms;

namespace LannoVan.Core.Api.Entities
{
    /// <summary>
    /// Shows Identity in the debugger instead of the type name.
    /// </summary>
    [DebuggerDisplay("{Identity}")]
    public abstract class LocationBase : BindableObject
    {
        private double latitude;
        private double longitude;
        private string id;
        private string type;

        public double Latitude
        {
            get { return latitude; }
            set
            {
                // Coordinates are compared as exact doubles, so any change, however small, sends a
                // notification.
                if (latitude != value)
                {
                    latitude = value;
                    OnPropertyChanged("Latitude");
                }
            }
        }

        public double Longitude
        {
            get { return longitude; }
            set
            {
                if (longitude != value)
                {
                    longitude = value;
                    OnPropertyChanged("Longitude");
                }
            }
        }

        public string Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged("Id");
                    // Identity is computed from Type and Id, so changing either one must also
                    // notify Identity, or bound views keep the old identity.
                    OnPropertyChanged("Identity");
                }
            }
        }

        public string Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged("Type");
                    OnPropertyChanged("Identity");
                }
            }
        }

        /// <summary>
        /// A new LocationIdentity is built on every read, from the current Type and Id.
        /// </summary>
        public LocationIdentity Identity
            => new LocationIdentity(Type, Id);

        /// <summary>
        /// When a favourite's row was last written; read back from the favourites tables.
        /// </summary>
        public System.DateTime LastModified { get; set; }
    }
}
