/*
 * Calls the Places autocomplete web endpoint synchronously and turns the JSON reply into a
 * GooglePlaceAutoCompleteResult. The API key is read from the app manifest meta-data on first use
 * and cached in a static field, and the base address comes from the LANNOVAN_GOOGLE_API_URL
 * environment variable when it is set. Results are limited to the countries in
 * GoogleKeyConstants.CountryLock, and null is returned when the key is missing, the status is not
 * a success, or the body is blank or ERROR.
 */
using Android.App;
using Android.Content.PM;
using Android.Util;
using LannoVan.Core.Helpers;
using LannoVan.Droid.Constants;
using LannoVan.Droid.Gms.Services.Models;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace LannoVan.Droid.Gms.Services
{
    public class GoogleMapsApiService : IGoogleMapsApiService
    {
        private static string _googleMapsKey = null;
        /// <summary>
        /// Resolved once per process, when the class is first used.
        /// </summary>
        private static string ApiBaseAddress = Environment.GetEnvironmentVariable("LANNOVAN_GOOGLE_API_URL") ?? GoogleKeyConstants.GoogleUri;

        private HttpClient CreateClient()
        {
            var client = new HttpClient();
            client.BaseAddress = new Uri(ApiBaseAddress);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }

        public GooglePlaceAutoCompleteResult GetPlaces(string text)
        {
            GooglePlaceAutoCompleteResult result = null;

            if (string.IsNullOrWhiteSpace(_googleMapsKey))
            {
                try
                {
                    // A failed lookup is logged and falls through to the blank-key check below.
                    _googleMapsKey = CrossCurrentActivity.Current.Activity.PackageManager.GetApplicationInfo(Application.Context.PackageName, PackageInfoFlags.MetaData).MetaData.GetString(GoogleKeyConstants.ApiKey);
                }
                catch (Exception ex)
                {
                    DebugHelpers.L($"Error getting manifest! {ex}");
                }

                if (string.IsNullOrWhiteSpace(_googleMapsKey))
                {
                    DebugHelpers.L("API key needs to be set");
                    Log.Error("Locator App - Get Places", "No google API key set!");
                    // The cache stays blank, so the next call tries the manifest again.
                    return null;
                }
            }

            using (var client = CreateClient())
            {
                var countryList = GetCountryList();

                // For the input "Kings Cross" the query holds
                // input=Kings%20Cross&components=country:GB|country:GG|country:IM|country:JE|country:GI;
                // the async calls are waited on, so this blocks the calling thread.
                var response = client.GetAsync($"api/place/autocomplete/json?input={Uri.EscapeDataString(text)}&components={countryList}&key={_googleMapsKey}").ConfigureAwait(false).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var json = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (!string.IsNullOrWhiteSpace(json) && json != "ERROR")
                    {
                        result = Task.Run(() => JsonConvert.DeserializeObject<GooglePlaceAutoCompleteResult>(json)).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }
            }
            return result;
        }

        private string GetCountryList()
        {
            // Fallback used only when CountryLock is empty.
            string countryList = "country:GB";
            if (GoogleKeyConstants.CountryLock.Any())
            {
                countryList = string.Empty;
                foreach(var country in GoogleKeyConstants.CountryLock)
                {
                    // The first code gets no leading pipe, which gives country:GB|country:GG and
                    // so on.
                    if (string.IsNullOrWhiteSpace(countryList))
                    {
                        countryList = "country:" + country.ToUpper();
                    }
                    else
                    {
                        countryList = countryList + "|country:" + country.ToUpper();

                    }
                }
            }

            return countryList;
        }
    }
}
