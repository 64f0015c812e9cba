/*
 * Shapes for Places JSON: GooglePlace reads a place-details object by hand, while the other
 * classes are filled by Json.NET through their JsonProperty names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LannoVan.Droid.Gms.Services.Models
{
    public class GooglePlace
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Raw { get; set; }

        /// <summary>
        /// Expects result.name and result.geometry.location.lat and lng to be present; Raw keeps
        /// the whole object as JSON text.
        /// </summary>
        public GooglePlace(JObject jsonObject)
        {
            Name = (string)jsonObject["result"]["name"];
            Latitude = ((double)jsonObject["result"]["geometry"]["location"]["lat"]);
            Longitude = ((double)jsonObject["result"]["geometry"]["location"]["lng"]);
            Raw = jsonObject.ToString();
        }
    }

    /// <summary>
    /// One autocomplete suggestion; GooglePlacesAutocomplete passes on only its Description.
    /// </summary>
    public class GooglePlaceAutoCompletePrediction
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("structured_formatting")]
        public StructuredFormatting StructuredFormatting { get; set; }
    }

    /// <summary>
    /// Splits a suggestion into its main and secondary text.
    /// </summary>
    public class StructuredFormatting
    {
        [JsonProperty("main_text")]
        public string MainText { get; set; }

        [JsonProperty("secondary_text")]
        public string SecondaryText { get; set; }
    }

    public class GooglePlaceAutoCompleteResult
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Mapped from the predictions array; it stays null if the reply has none.
        /// </summary>
        [JsonProperty("predictions")]
        public System.Collections.Generic.List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; }
    }
}
