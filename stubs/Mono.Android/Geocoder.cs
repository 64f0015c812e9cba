// Stand-in for Android's device geocoder, which asks Google's geocode web service; here the base
// address is the LANNOVAN_GOOGLE_API_URL setting.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Newtonsoft.Json.Linq;

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Geocoder : Java.Lang.Object
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public Geocoder(Context context)
        {
        }

        /// <summary>The places whose names match, best first; none when the service can't be reached.</summary>
        public async Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
        {
            var addresses = new List<Address>();
            // Network failures and timeouts give an empty list here, whereas Android's geocoder
            // throws an IOException when the service can't be reached.
            try
            {
                var baseUri = new Uri(DeviceState.GoogleApiUrl.TrimEnd('/') + "/");
                var json = await client.GetStringAsync(new Uri(baseUri, "api/geocode/json?address=" + Uri.EscapeDataString(locationName))).ConfigureAwait(false);
                foreach (var result in (JArray)JObject.Parse(json)["results"] ?? new JArray())
                {
                    if (addresses.Count == maxResults)
                    {
                        break;
                    }
                    var location = result["geometry"]["location"];
                    addresses.Add(new Address
                    {
                        Latitude = (double)location["lat"],
                        Longitude = (double)location["lng"]
                    });
                }
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException)
            {
            }
            return addresses;
        }
    }
}
