/*
 * Sends location searches, id lookups and institution-name requests to the API and turns the JSON
 * replies into location entities. The constructor builds one HttpClient with base address, timeout
 * and default headers. It also builds one Newtonsoft serializer whose converter list depends on
 * two App feature flags, and every request method reuses both. Each public method has a token-less
 * overload that passes CancellationToken.None. Each request goes to a relative path, throws on a
 * non-success status, then streams the body through a JsonTextReader into the serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Api.Json;
using LannoVan.Core.Api.Models;
using LannoVan.Core.Api.ValueObjects;
using LannoVan.Core.Constants;
using LannoVan.Core.Extensions;
using LannoVan.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace LannoVan.Core.Api
{
    public class ApiClient
    {
        /// <summary>
        /// The trailing slash matters: relative paths such as "location/SearchAroundPoint2" resolve
        /// to ".../api/location/SearchAroundPoint2", while without it the "api" segment would be
        /// replaced.
        /// </summary>
        public static readonly Uri ApiUri = App.IsInternalTestEnvironment
            ? new Uri(LinkConstants.Urls.Api.TestSite + "/api/")
            : new Uri(LinkConstants.Urls.Api.ProdSite + "/api/");

        /// <summary>
        /// Keys are Xamarin.Forms platform names; ApiUserAgent looks up Device.RuntimePlatform here
        /// to fill the parentheses of the User-Agent header.
        /// </summary>
        private static readonly Dictionary<string, string> PlatformUserAgentMap =
            new Dictionary<string, string>()
        {
            { Device.iOS, "iOS" },
            { Device.Android, "Android" }
        };

        private readonly HttpClientHandler httpClientHandler;
        private readonly HttpClient httpClient;
        /// <summary>
        /// Built once in the constructor and shared by all requests, so the registered converters
        /// apply to every reply and to the request body of GetLocationsByIds.
        /// </summary>
        private readonly JsonSerializer serializer;

        public ApiClient()
        {
            httpClientHandler = new HttpClientHandler();

            // A request running past 10000 ms (10 seconds) is cancelled by HttpClient and surfaces
            // as a TaskCanceledException.
            httpClient = new HttpClient(httpClientHandler)
            {
                BaseAddress = ApiUri,
                Timeout = TimeSpan.FromMilliseconds(10000)
            };

            // Default headers go on every request sent through this client.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(ApiUserAgent);
            httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");

            var jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.Converters.Add(new LocationEntityConverter());
            jsonSerializerSettings.Converters.Add(new AtmConverter());
            jsonSerializerSettings.Converters.Add(new PostOfficeConverter());
            jsonSerializerSettings.Converters.Add(new PostOfficeOpeningHoursConverter());

            // Banking hub and cashback point converters are registered only while their feature
            // flags are off. BankingHubsConverter reads OpeningHours through the serializer, so
            // its opening-hours converter is added in the same step.
            if (!App.HideBankingHubsChanges)
            {
                jsonSerializerSettings.Converters.Add(new BankingHubsConverter());
                jsonSerializerSettings.Converters.Add(new BankingHubsOpeningHoursConverter());
            }

            if (!App.HideJalmelioChanges)
            {
                jsonSerializerSettings.Converters.Add(new JalmelioCashbackPointConverter());
                jsonSerializerSettings.Converters.Add(new JalmelioCashbackPointOpeningHoursConverter());
            }

            serializer = JsonSerializer.CreateDefault(jsonSerializerSettings);
        }

        public Task<AtmSearchResponse> SearchForLocationsAroundPoint(AtmSearchRequest searchRequest)
            => SearchForLocationsAroundPoint(searchRequest, CancellationToken.None);

        public async Task<AtmSearchResponse> SearchForLocationsAroundPoint(
            AtmSearchRequest searchRequest, CancellationToken cancelToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "location/SearchAroundPoint2");

            var serializedRequest = searchRequest.ToJson();

            // The request JSON is written without indentation and sent as UTF-8 application/json.
            request.Content = new StringContent(serializedRequest.ToString(Formatting.None),
                Encoding.UTF8, "application/json");

            var response = await httpClient.SendAsync(request, cancelToken).ConfigureAwait(false);

            // Throws HttpRequestException on a non-2xx status before any of the body is read.
            response.EnsureSuccessStatusCode();

            var stream = await response.Content.ReadAsStreamAsync();

            try
            {
                // Disposing the stream here also covers the case where deserialization throws.
                using (stream)
                using (var sr = new StreamReader(stream))
                using (var jsonTextReader = new JsonTextReader(sr))
                {
                    return serializer.Deserialize<AtmSearchResponse>(jsonTextReader);
                }
            }
            catch (Exception ex)
            {
                // Only deserialization errors reach this block; they are logged and rethrown with
                // "throw;", which keeps the original stack trace, while send and status errors
                // propagate without logging.
                DebugHelpers.L(ex, 0, "failed to deserialize results");
                throw;
            }
        }

        public Task<IEnumerable<LocationBase>> GetLocationsByIds(IEnumerable<LocationIdentity> locations)
            => GetLocationsByIds(locations, CancellationToken.None);

        public async Task<IEnumerable<LocationBase>> GetLocationsByIds(
            IEnumerable<LocationIdentity> locations, CancellationToken cancelToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "location/GetLocationsById");

            // Body shape is {"Locations":[...]}, with each identity serialized by the shared
            // serializer.
            var requestBody = new JObject
            {
                ["Locations"] = JArray.FromObject(locations, serializer)
            };

            request.Content = new StringContent(requestBody.ToString(Formatting.None),
                Encoding.UTF8, "application/json");

            var response = await httpClient.SendAsync(request, cancelToken);
            response.EnsureSuccessStatusCode();

            using (var stream = await response.Content.ReadAsStreamAsync())
            using (var sr = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                // The reply has the same shape as a search response, and only its SearchResults
                // list is returned.
                return serializer.Deserialize<AtmSearchResponse>(jsonTextReader).SearchResults;
            }
        }

        public Task<IEnumerable<string>> RetrieveAllInstitutionNames()
            => RetrieveAllInstitutionNames(CancellationToken.None);

        public async Task<IEnumerable<string>> RetrieveAllInstitutionNames(CancellationToken cancelToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "atm/RetrieveInstitutionNames");

            // Added per request on top of the default Accept header; AcceptCharset asks for UTF-8.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));

            var response = await httpClient.SendAsync(request, cancelToken);
            response.EnsureSuccessStatusCode();

            using (var stream = await response.Content.ReadAsStreamAsync())
            using (var sr = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                // Expects a top-level JSON array, read as a JArray and then converted to a
                // sequence of strings.
                return serializer.Deserialize<JArray>(jsonTextReader)
                    .ToObject<IEnumerable<string>>();
            }
        }

        /// <summary>
        /// With the iOS entry this gives "LannoVan/1.0 (iOS)".
        /// </summary>
        public static string ApiUserAgent
            => $"LannoVan/1.0 ({PlatformUserAgentMap.GetValueOrDefault(Device.RuntimePlatform)})";
    }
}
