// Stand-in for the locator API the app asks (and, for the Google maps web API, see Places.cs):
// answers from locations.json, a data file of made-up locations, really filtering by distance,
// type, filters and operators. Listens on 127.0.0.1 at the port given (0 picks a free one) and
// prints "listening on URL" once it does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var port = args.Length > 0 ? args[0] : "0";
var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "locations.json")));
var locations = new Locations(data);

app.MapPost("/api/location/SearchAroundPoint2", async (HttpRequest request) =>
{
    var body = await ReadBody(request);
    return body == null || !SearchRequest.TryRead(body, out var search)
        ? Results.BadRequest()
        : Results.Json(new JsonObject { ["SearchResults"] = new JsonArray(locations.Search(search).ToArray()) });
});

app.MapPost("/api/location/GetLocationsById", async (HttpRequest request) =>
{
    var body = await ReadBody(request);
    if (body?["Locations"] is not JsonArray wanted)
    {
        return Results.BadRequest();
    }
    var found = new List<JsonNode>();
    foreach (var identity in wanted)
    {
        if (identity?["Type"]?.GetValueKind() != JsonValueKind.String || identity["Id"]?.GetValueKind() != JsonValueKind.String)
        {
            return Results.BadRequest();
        }
        var location = locations.Find((string)identity["Type"], (string)identity["Id"]);
        if (location != null)
        {
            found.Add(location);
        }
    }
    return Results.Json(new JsonObject { ["SearchResults"] = new JsonArray(found.ToArray()) });
});

app.MapGet("/api/atm/RetrieveInstitutionNames", () => Results.Json(data["Operators"]));

Places.Map(app);

await app.StartAsync();
Console.WriteLine("listening on " + app.Urls.First());
await app.WaitForShutdownAsync();

static async System.Threading.Tasks.Task<JsonNode> ReadBody(HttpRequest request)
{
    try
    {
        return await JsonNode.ParseAsync(request.Body);
    }
    catch (JsonException)
    {
        return null;
    }
}

/// <summary>What a search asks for, read from the app's request.</summary>
sealed class SearchRequest
{
    public double Latitude;
    public double Longitude;
    public Dictionary<string, JsonNode> Preference = new();
    public List<string> InstitutionNames = new();

    /// <summary>The flag of a filter group's key, e.g. ("Service", "0"); false when absent.</summary>
    public bool Flag(string group, string key) => Preference.TryGetValue(group, out var g) && g?[key]?.GetValueKind() == JsonValueKind.True;

    public static bool TryRead(JsonNode body, out SearchRequest request)
    {
        request = null;
        if (body is not JsonObject
            || body["Latitude"]?.GetValueKind() != JsonValueKind.Number
            || body["Longitude"]?.GetValueKind() != JsonValueKind.Number
            || body["SearchPreference"] is not JsonObject preference)
        {
            return false;
        }
        request = new SearchRequest
        {
            Latitude = (double)body["Latitude"],
            Longitude = (double)body["Longitude"],
            Preference = preference.ToDictionary(p => p.Key, p => p.Value),
        };
        if (body["InstitutionNames"] is JsonArray names)
        {
            request.InstitutionNames = names.Select(n => (string)n).ToList();
        }
        return true;
    }
}

sealed class Locations
{
    /// <summary>Searches return at most this many locations, all within this radius.</summary>
    public const int MaximumResults = 20;
    public const double RadiusMeters = 16000;

    readonly List<JsonObject> all;

    public Locations(JsonNode data)
    {
        all = data["Locations"].AsArray().Select(l => l.AsObject()).ToList();
    }

    static string Type(JsonObject location) => (string)location["Type"];

    static bool Bool(JsonObject location, string field) => location[field]?.GetValueKind() == JsonValueKind.True;

    static bool ServerBool(JsonObject location, string field) => location["Server"]?[field]?.GetValueKind() == JsonValueKind.True;

    /// <summary>The location as the app receives it: without the fields kept for the server.</summary>
    static JsonObject Reply(JsonObject location, double? meters = null)
    {
        var reply = location.DeepClone().AsObject();
        reply.Remove("Server");
        if (meters.HasValue && (Type(location) == "ATM" || Type(location) == "ATM_CT"))
        {
            reply["RawDistance"] = Math.Round(meters.Value);
            reply["Distance"] = Math.Round(meters.Value / 1609.344, 2);
        }
        return reply;
    }

    public JsonNode Find(string type, string id) =>
        all.Where(l => Type(l) == type && (string)l["Id"] == id).Select(l => Reply(l)).FirstOrDefault();

    public IEnumerable<JsonNode> Search(SearchRequest request) =>
        all.Select(l => (Location: l, Meters: DistanceMeters(request.Latitude, request.Longitude, (double)l["Latitude"], (double)l["Longitude"])))
            .Where(x => x.Meters <= RadiusMeters && Wanted(x.Location, request))
            .OrderBy(x => x.Meters)
            .Take(MaximumResults)
            .Select(x => Reply(x.Location, x.Meters));

    /// <summary>
    /// Its type is asked for, and it meets each filter that is on. A filter judges only the
    /// types that carry its field; the app has already left out the types that can't meet it.
    /// </summary>
    static bool Wanted(JsonObject location, SearchRequest request)
    {
        var type = Type(location);
        var typeKey = type switch { "ATM" => "0", "Post Office" => "1", "ATM_CT" => "2", "Banking Hub" => "3", _ => null };
        if (typeKey == null || !request.Flag("CashLocation", typeKey))
        {
            return false;
        }

        bool Meets(string field) => !location.ContainsKey(field) || Bool(location, field);

        if (request.Flag("Withdraw", "1") && !Meets("FiverNotes")) return false;
        if (request.Flag("Service", "0") && location.ContainsKey("WithdrawalCharge") && (int)location["WithdrawalCharge"] != 0) return false;
        if (request.Flag("Service", "1") && !Meets("PinManagement")) return false;
        if (request.Flag("Service", "2") && !ServerBool(location, "SomeoneToHelp")) return false;
        if (request.Flag("Service", "3") && !ServerBool(location, "BalanceEnquiry")) return false;
        if (request.Flag("Accessibility", "0") && !(Bool(location, "Wheelchair") || Bool(location, "WheelChair"))) return false;
        if (request.Flag("Accessibility", "1") && !Meets("StepFree")) return false;
        if (request.Flag("Accessibility", "2") && !Meets("Hearing")) return false;
        if (request.Flag("Accessibility", "3") && !Meets("Audio")) return false;

        if (location.ContainsKey("DepositCapability"))
        {
            var takesDeposits = (string)location["DepositCapability"] is "D" or "A";
            var denomination = (string)location["DepositDenomination"];
            if (request.Flag("Deposit", "0") && !(takesDeposits && denomination is "N" or "M")) return false;
            if (request.Flag("Deposit", "1") && !(takesDeposits && denomination is "C" or "M")) return false;
        }

        var currency = request.Preference.TryGetValue("Withdraw", out var withdraw) && withdraw?["3"]?.GetValueKind() == JsonValueKind.String
            ? (string)withdraw["3"] : "";
        if (currency.Length > 0 && location.ContainsKey("Currency1")
            && !Enumerable.Range(1, 5).Any(i => (string)location[$"Currency{i}"] == currency))
        {
            return false;
        }

        if (request.InstitutionNames.Count > 0 && (type == "ATM" || type == "ATM_CT")
            && !request.InstitutionNames.Contains((string)location["Server"]?["InstitutionName"]))
        {
            return false;
        }
        return true;
    }

    /// <summary>Great-circle distance on a sphere of the earth's mean radius.</summary>
    public static double DistanceMeters(double latitude1, double longitude1, double latitude2, double longitude2)
    {
        static double Radians(double degrees) => degrees * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Radians(latitude2 - latitude1) / 2), 2)
            + Math.Cos(Radians(latitude1)) * Math.Cos(Radians(latitude2)) * Math.Pow(Math.Sin(Radians(longitude2 - longitude1) / 2), 2);
        return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }
}
