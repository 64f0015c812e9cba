/*
 * Hands out a new GooglePlacesAutocomplete on every call, so each caller gets its own debounce
 * timer and request state.
 */
using LannoVan.Core.Maps;

namespace LannoVan.Droid.Gms
{
    public class GoogleLocationAutocompleteFactory : ILocationAutocompleterFactory
    {
        public ILocationAutocompleter Create()
        {
            return new GooglePlacesAutocomplete();
        }
    }
}
