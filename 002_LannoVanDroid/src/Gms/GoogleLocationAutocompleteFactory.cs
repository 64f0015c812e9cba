using LannoVan.Maps;

namespace LannoVan.Droid.Gms
{
    public class GoogleLocationAutocompleteFactory : LannoVan.Maps.ILocationAutocompleterFactory
    {
        /// <summary>
        /// Each call returns a new autocompleter with its own timer and request state.
        /// </summary>
        public ILocationAutocompleter Create()
        {
            return new GooglePlacesAutocomplete();
        }
    }
}
