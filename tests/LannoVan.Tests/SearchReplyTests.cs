using System;
using System.Collections.Generic;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>What the user sees for each kind of reply from the locator API.</summary>
    public class SearchReplyTests
    {
        /// <summary>Runs the app to its first search against a server that gives this reply.</summary>
        static string FirstSearchWith(int status, string body)
        {
            using (var server = new FakeLocatorServer(path => path.EndsWith("RetrieveInstitutionNames") ? (200, "[]") : (status, body)))
            {
                return AndroidHostRun.LastScreen(AndroidHostRun.Start(AndroidHostRun.ThroughStartUp, new Dictionary<string, string>
                {
                    ["LANNOVAN_DEVICE_LOCATION"] = "51.5074,-0.1278",
                    ["LANNOVAN_API_URL"] = server.Url
                }));
            }
        }

        [Fact]
        public void AnEmptyResultSaysNoLocationsWereFound()
        {
            Assert.Contains("No cash access locations found near this location.", FirstSearchWith(200, "{\"SearchResults\":[]}"));
        }

        [Fact]
        public void AnUnknownTypeInTheReplyFailsTheSearch()
        {
            var screen = FirstSearchWith(200, "{\"SearchResults\":[{\"Type\":\"Kiosk\",\"Id\":\"K1\",\"Latitude\":51.5,\"Longitude\":-0.12}]}");

            Assert.Contains("Could not search for ATMs.", screen);
        }

        [Fact]
        public void AServerErrorReadsAsNoConnection()
        {
            Assert.Contains("no internet connection available", FirstSearchWith(500, "{}"));
        }
    }
}
