/*
 * Builds the JSON body for a search around a point from the coordinates plus the advanced-search
 * view model's filter flags and institution choices.
 */
using LannoVan.ViewModels;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace LannoVan.Api.Models
{
  public class AtmSearchRequest
  {
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    /// <summary>
    /// Must be set before ToJson, which reads it for every field after the coordinates.
    /// </summary>
    public AtmAdvancedSearchViewModel AdvancedSearchParameters { get; set; }

    public JObject ToJson()
    {
      var requestBody = new JObject();
      
      requestBody.Add("Latitude", this.Latitude);
      requestBody.Add("Longitude", this.Longitude);
      requestBody.Add("FiverNotes", this.AdvancedSearchParameters.FiverNotes);
      requestBody.Add("Audio", this.AdvancedSearchParameters.Audio);
      requestBody.Add("PinManagement", this.AdvancedSearchParameters.PinManagement);
      requestBody.Add("Wheelchair", this.AdvancedSearchParameters.Wheelchair);
      requestBody.Add("OnlyFreeToUse", this.AdvancedSearchParameters.OnlyFreeToUse);
      requestBody.Add("IncludePostOffices", this.AdvancedSearchParameters.IncludePostOffices);
      // Cashback at the till adds type id 3 to the base id 1, so the value is "1,3" when included
      // and "1" otherwise.
      requestBody.Add("ATMTypeIds", this.AdvancedSearchParameters.IncludeCashbackAtTheTill ? "1,3" : "1");

      // When every institution is marked WillFilter, or the list is empty, an empty array is sent.
      // Otherwise only the marked names are sent; for example, two marked out of five sends those
      // two names.
      if (this.AdvancedSearchParameters.InstitutionList.All(ins => ins.WillFilter))
      {
        requestBody.Add("InstitutionNames", new JArray());
      }
      else
      {
        requestBody.Add("InstitutionNames", new JArray(this.AdvancedSearchParameters.InstitutionList.Where(ins => ins.WillFilter).Select(ins => ins.InstitutionName)));
      }

      return requestBody;
    }
  }
}
