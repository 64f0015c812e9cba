/*
 * Runs the app to its first search against a fake locator server that gives a chosen status and
 * body, and checks the message the user sees for each kind of reply. The server answers
 * operator-name requests itself, so only the search gets the chosen reply and delay.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>What the user sees for each kind of reply from the locator API.</summary>
    public class SearchReplyTests
    {
        /// <summary>
        /// Runs the app to its first search against a server that gives this reply, after a delay
        /// in seconds that the user waits out.
        /// </summary>
        static string FirstSearchWith(int status, string body, int delay = 0)
        {
            using (var server = new FakeLocatorServer(path =>
            {
                // Operator names always get an empty list at once, so the test's status and delay
                // never apply to that request.
                if (path.EndsWith("RetrieveInstitutionNames"))
                {
                    return (200, "[]");
                }
                Thread.Sleep(TimeSpan.FromSeconds(delay));
                return (status, body);
            }))
            {
                // With a delay, the script waits that many seconds at the map so the reply can
                // arrive before the last screen; without one, the start-up steps are enough.
                var touch = delay > 0 ? AndroidHostRun.AtTheMap($"wait {delay}") : AndroidHostRun.ThroughStartUp;
                // Pointing the API URL at the fake server sends the app's requests through the
                // handler above.
                return AndroidHostRun.LastScreen(AndroidHostRun.Start(touch, new Dictionary<string, string>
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
            // A location whose Type is not one the app knows makes the whole search fail rather
            // than being skipped.
            var screen = FirstSearchWith(200, "{\"SearchResults\":[{\"Type\":\"Kiosk\",\"Id\":\"K1\",\"Latitude\":51.5,\"Longitude\":-0.12}]}");

            Assert.Contains("Could not search for ATMs.", screen);
        }

        [Fact]
        public void AServerErrorReadsAsNoConnection()
        {
            Assert.Contains("no internet connection available", FirstSearchWith(500, "{}"));
        }

        [Fact]
        public void AReplyLaterThanTheTimeoutReadsAsATimeout()
        {
            // The reply is held for 11 s, which this test takes to be beyond the search timeout.
            Assert.Contains("Could not search for ATMs, the internet connection timed out.", FirstSearchWith(200, "{\"SearchResults\":[]}", 11));
        }
    }
}
