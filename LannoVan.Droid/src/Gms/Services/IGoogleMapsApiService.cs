/*
 * Contract for fetching autocomplete predictions for a search text, used by
 * GooglePlacesAutocomplete.
 */
using LannoVan.Droid.Gms.Services.Models;

namespace LannoVan.Droid.Gms.Services
{
    public interface IGoogleMapsApiService
    {
        GooglePlaceAutoCompleteResult GetPlaces(string text);
    }
}
