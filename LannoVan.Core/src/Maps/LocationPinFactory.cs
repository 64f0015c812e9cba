/*
 * Wraps locations in map pins; each pin asks the injected resolver for its image filename and
 * z-index whenever those properties are read.
 */
using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.Maps
{
    /// <summary>
    /// Gives every pin the same image resolver instance.
    /// </summary>
    public class LocationPinFactory
    {
        private readonly ILocationImageResolver locationImageResolver;

        public LocationPinFactory(ILocationImageResolver locationImageResolver)
        {
            this.locationImageResolver = locationImageResolver;
        }

        public LocationPin CreateLocationPin(LocationBase location)
        {
            // The location is passed as given, and the pin reads it only on access, so a null
            // location fails only when Label or Position is first read.
            return new LocationPin(location, locationImageResolver);
        }
    }
}
