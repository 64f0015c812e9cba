using LannoVan.Api.Entities;

namespace LannoVan.Maps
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
            return new LocationPin(location, locationImageResolver);
        }
    }
}
