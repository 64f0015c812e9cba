/*
 * Wraps the location service over HTTP. One HttpClient per instance sends every request, with a
 * fixed base address, a 10-second timeout, a platform user agent and a JSON Accept header. One
 * JsonSerializer carrying four location converters turns each reply into entities. Each public
 * operation has a token-less overload that passes CancellationToken.None. Every request method
 * follows the same path: build a relative request, send it, throw on a non-success status, then
 * stream the body through a JsonTextReader into the serializer instead of reading it into a string
 * first.
 */
using LannoVan.Api.Entities;
using LannoVan.Api.Json;
using LannoVan.Api.Models;
using LannoVan.Api.ValueObjects;
using LannoVan.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LannoVan.Api
{
  public class ApiClient
  {
    /// <summary>
    /// Relative paths such as "location/SearchAroundPoint" resolve against this address, and the
    /// trailing slash keeps "api/" in the combined URI.
    /// </summary>
    public static readonly Uri ApiUri = new Uri("https://locator-services.example/api/");

    /// <summary>
    /// Keys are the platform names that Xamarin.Forms reports, and the value fills the parentheses
    /// of the user agent; for example, an Android device sends "LannoVan/1.0 (Android)".
    /// </summary>
    private static readonly Dictionary<string, string> PlatformUserAgentMap = new Dictionary<string, string>()
    {
      {Device.iOS, "iOS"},
      {Device.Android, "Android"}
    };

    private readonly HttpClient httpClient;
    private readonly HttpClientHandler httpClientHandler;
    private readonly JsonSerializer serializer;

    /// <summary>
    /// On a platform missing from the map the lookup yields the default, so the agent reads
    /// "LannoVan/1.0 ()".
    /// </summary>
    public static string ApiUserAgent => "LannoVan/1.0 (" + PlatformUserAgentMap.GetValueOrDefault(Device.RuntimePlatform) + ")";

    /// <summary>
    /// Headers, timeout and serializer settings are fixed here, so every request from one instance
    /// shares them.
    /// </summary>
    public ApiClient()
    {
      this.httpClientHandler = new HttpClientHandler();
      this.httpClient = new HttpClient(httpClientHandler)
      {
        BaseAddress = ApiUri,
        Timeout = TimeSpan.FromMilliseconds(10000)
      };
      this.httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(ApiUserAgent);
      this.httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");

      // Json.NET asks each converter's CanConvert, and each one matches a single exact type. So
      // LocationBase, Atm, PostOffice and PostOfficeOpeningHours each reach only their own
      // converter, whatever the registration order.
      var serializerSettings = new JsonSerializerSettings();
      
      serializerSettings.Converters.Add(new LocationEntityConverter());
      serializerSettings.Converters.Add(new AtmConverter());
      serializerSettings.Converters.Add(new PostOfficeConverter());
      serializerSettings.Converters.Add(new PostOfficeOpeningHoursConverter());

      this.serializer = JsonSerializer.CreateDefault(serializerSettings);
    }

    public Task<AtmSearchResponse> SearchForLocationsAroundPoint(AtmSearchRequest searchRequest)
    {
      return this.SearchForLocationsAroundPoint(searchRequest, CancellationToken.None);
    }

    public async Task<AtmSearchResponse> SearchForLocationsAroundPoint(AtmSearchRequest searchRequest, CancellationToken cancelToken)
    {
      var request = new HttpRequestMessage(HttpMethod.Post, "location/SearchAroundPoint");

      // The body is the compact JSON from AtmSearchRequest.ToJson, which reads
      // AdvancedSearchParameters, so that must be set before the call.
      var payload = searchRequest.ToJson();
      request.Content = new StringContent(payload.ToString(Formatting.None), Encoding.UTF8, "application/json");
      var result = await this.httpClient.SendAsync(request, cancelToken);

      // A non-2xx status throws HttpRequestException here, before any of the body is read.
      result.EnsureSuccessStatusCode();

      var content = await result.Content.ReadAsStreamAsync();

      // The stacked usings dispose the JSON reader, the stream reader and the response stream even
      // when deserialization throws.
      using (content)
      using (var reader = new StreamReader(content))
      using (var jsonReader = new JsonTextReader(reader))
      {
        // Each element of the SearchResults array is typed LocationBase, so
        // LocationEntityConverter picks its concrete class.
        return this.serializer.Deserialize<AtmSearchResponse>(jsonReader);
      }
    }

    public Task<IEnumerable<LocationBase>> GetLocationsByIds(IEnumerable<LocationIdentity> locations)
    {
      return this.GetLocationsByIds(locations, CancellationToken.None);
    }

    public async Task<IEnumerable<LocationBase>> GetLocationsByIds(IEnumerable<LocationIdentity> locations, CancellationToken cancelToken)
    {
      var request = new HttpRequestMessage(HttpMethod.Post, "location/GetLocationsById");

      // The identities are written by the configured serializer, and no registered converter
      // matches LocationIdentity, so each is written from its public Type and Id properties.
      var data = new JObject
      {
        ["Locations"] = JArray.FromObject(locations, this.serializer)
      };

      request.Content = new StringContent(data.ToString(Formatting.None), Encoding.UTF8, "application/json");
      var result = await this.httpClient.SendAsync(request, cancelToken);

      result.EnsureSuccessStatusCode();

      var content = await result.Content.ReadAsStreamAsync();

      using (content)
      using (var reader = new StreamReader(content))
      using (var jsonReader = new JsonTextReader(reader))
      {
        // The reply is read with the same shape as a search, and only its SearchResults list is
        // returned.
        return this.serializer.Deserialize<AtmSearchResponse>(jsonReader).SearchResults;
      }
    }

    public Task<IEnumerable<string>> RetrieveAllInstitutionNames()
    {
      return RetrieveAllInstitutionNames(CancellationToken.None);
    }

    public async Task<IEnumerable<string>> RetrieveAllInstitutionNames(CancellationToken cancelToken)
    {
      var request = new HttpRequestMessage(HttpMethod.Get, "atm/RetrieveInstitutionNames");
      request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
      request.Headers.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
      var result = await this.httpClient.SendAsync(request, cancelToken);

      result.EnsureSuccessStatusCode();

      var content = await result.Content.ReadAsStreamAsync();

      using (content)
      using (var reader = new StreamReader(content))
      using (var jsonReader = new JsonTextReader(reader))
      {
        // The body is expected to be a bare JSON array of strings; it is loaded as a JArray and
        // then converted to a string sequence.
        return this.serializer.Deserialize<JArray>(jsonReader).ToObject<IEnumerable<string>>();
      }
    }
  }
}
