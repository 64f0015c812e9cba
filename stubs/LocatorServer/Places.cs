// Stand-in for Google's maps web API under /maps/: Places autocomplete and geocoding, answered
// from places.json, a data file of made-up places, matching the query's words against each
// place's description.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

static class Places
{
    /// <summary>Autocomplete gives at most this many predictions.</summary>
    const int MaximumPredictions = 5;

    static readonly char[] Separators = { ' ', ',' };

    public static void Map(WebApplication app)
    {
        var places = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")))["Places"].AsArray()
            .Select(p => p.AsObject()).ToList();

        app.MapGet("/maps/api/place/autocomplete/json", (HttpRequest request) =>
        {
            string input = request.Query["input"];
            string key = request.Query["key"];
            if (string.IsNullOrWhiteSpace(key))
            {
                return Results.Json(new JsonObject { ["status"] = "REQUEST_DENIED", ["error_message"] = "You must use an API key.", ["predictions"] = new JsonArray() });
            }
            var countries = ((string)request.Query["components"] ?? "").Split('|')
                .Where(c => c.StartsWith("country:", StringComparison.OrdinalIgnoreCase))
                .Select(c => c.Substring("country:".Length).ToUpperInvariant()).ToList();
            var predictions = places
                .Where(p => (countries.Count == 0 || countries.Contains((string)p["Country"])) && Matches(p, input))
                .Take(MaximumPredictions)
                .Select(p => (JsonNode)new JsonObject
                {
                    // Unlike Google, whose place ids are opaque strings, the place_id below is
                    // built from the name, so "Bath" gives "place-bath".
                    ["description"] = Description(p),
                    ["place_id"] = "place-" + ((string)p["Name"]).ToLowerInvariant().Replace(' ', '-'),
                    ["structured_formatting"] = new JsonObject { ["main_text"] = (string)p["Name"], ["secondary_text"] = (string)p["Detail"] }
                }).ToArray();
            return Results.Json(new JsonObject { ["status"] = predictions.Length > 0 ? "OK" : "ZERO_RESULTS", ["predictions"] = new JsonArray(predictions) });
        });

        app.MapGet("/maps/api/geocode/json", (HttpRequest request) =>
        {
            // Unlike Google's geocoding service, which denies a request without a key, this route
            // reads no key; its results carry only formatted_address and geometry.location,
            // without the place_id, types and address_components that Google adds.
            string address = request.Query["address"];
            var results = places.Where(p => Matches(p, address))
                .Select(p => (JsonNode)new JsonObject
                {
                    ["formatted_address"] = Description(p),
                    ["geometry"] = new JsonObject { ["location"] = new JsonObject { ["lat"] = (double)p["Latitude"], ["lng"] = (double)p["Longitude"] } }
                }).ToArray();
            return Results.Json(new JsonObject { ["status"] = results.Length > 0 ? "OK" : "ZERO_RESULTS", ["results"] = new JsonArray(results) });
        });
    }

    static string Description(JsonObject place) => $"{place["Name"]}, {place["Detail"]}";

    static IEnumerable<string> Words(string text) =>
        (text ?? "").Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(w => w.ToLowerInvariant());

    /// <summary>
    /// Each word of the query starts a word of the place's description, ignoring case: "bat"
    /// and "Bath, UK" match "Bath, UK"; an empty query matches nothing.
    /// </summary>
    static bool Matches(JsonObject place, string query)
    {
        var queryWords = Words(query).ToList();
        var placeWords = Words(Description(place)).ToList();
        return queryWords.Count > 0 && queryWords.All(q => placeWords.Any(w => w.StartsWith(q, StringComparison.Ordinal)));
    }
}
