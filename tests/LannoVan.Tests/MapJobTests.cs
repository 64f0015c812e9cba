/*
 * Runs the app end to end through AndroidHostRun, which takes a script of steps and settings, such
 * as the device location, and returns the text of each screen. ScreenAfter picks the screen that
 * follows a given step and LastScreen picks the final one; the assertions read markers, pins and
 * list rows out of that text. Most tests start with the start-up steps at the London position and
 * add their own steps after them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>Searching around the user, the map, the list, search this area, background and back.</summary>
    public class MapJobTests
    {
        const string London = "51.5074,-0.1278";
        const string Bath = "51.3811,-2.359";

        /// <summary>
        /// Picks the distance from each list row, a line that starts with "- " and ends "| N miles
        /// away", matched in multiline mode: "... | 0.11 miles away" gives 0.11. The invariant
        /// culture keeps the dot as the decimal point whatever the machine's culture.
        /// </summary>
        static List<double> ListedMiles(string screen) =>
            Regex.Matches(screen, @"^- .*\| ([0-9.]+) miles away$", RegexOptions.Multiline)
                .Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToList();

        [Fact]
        public void FirstSearchShowsTheNearestLocationsOnTheMapAndInTheList()
        {
            var screen = AndroidHostRun.LastScreen(AndroidHostRun.Start(AndroidHostRun.ThroughStartUp, AndroidHostRun.At(London)));

            Assert.Contains($"map: centre {London}, 13 markers", screen);
            Assert.Contains("pin: Northway Bank on 3 Strand at 51.5074,-0.1253 [atm_no_charge, z 9]", screen);
            var miles = ListedMiles(screen);
            Assert.Equal(12, miles.Count);
            // Comparing with a sorted copy shows the rows run nearest first.
            Assert.Equal(miles.OrderBy(m => m), miles);
            Assert.StartsWith("- Northway Bank | Northway Bank branch, 3 Strand | 0.11 miles away", screen.Split('\n').First(l => l.StartsWith("- ")));
        }

        [Fact]
        public void WithNoLocationFixTheAppSaysSoRatherThanSearching()
        {
            var settings = AndroidHostRun.At(London);
            // Removing the device location leaves the app with no fix at all.
            settings.Remove("LANNOVAN_DEVICE_LOCATION");

            var screen = AndroidHostRun.LastScreen(AndroidHostRun.Start(AndroidHostRun.ThroughStartUp, settings));

            Assert.Contains("Could not find your location", screen);
            // With no fix, no search runs, so the map has no markers.
            Assert.Contains("0 markers", screen);
        }

        [Fact]
        public void TheLocationButtonSearchesAroundWhereTheDeviceIsNow()
        {
            // The device moves to Bath after the first search, and then the location button is
            // tapped to search around the new position.
            var output = AndroidHostRun.Start(AndroidHostRun.ThroughStartUp.Concat(new[] { $"move {Bath}", "tap Find ATMs near your location" }), AndroidHostRun.At(London));

            var screen = AndroidHostRun.LastScreen(output);
            Assert.Contains($"map: centre {Bath}", screen);
            Assert.Contains("- Fernwick Building Society | Fernwick Building Society branch, 3 Milsom Street | 0.11 miles away", screen);
            // The absence of any Strand row shows the London results were replaced rather than
            // added to.
            Assert.DoesNotContain("Strand", screen);
        }

        [Fact]
        public void PinsShowEachTypeOpenTheirDetailsAndTheMapFollowsTheUser()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.ThroughStartUp.Concat(new[] { "tap Haymarket Post Office on 66 Haymarket", "move 51.5274,-0.1278", "turn 90" }), AndroidHostRun.At(London));

            // The screen after "tap Yes" is the map before any of this test's own steps.
            var map = AndroidHostRun.ScreenAfter(output, "tap Yes");
            // Each marker kind has its own icon and z order, with the user's pin on top at 12.
            foreach (var pin in new[] { "[atm_no_charge, z 9]", "[atm_charge, z 6]", "[atm_deposit_no_charge, z 10]", "[atm_deposit_charge, z 7]", "[atm_deposit, z 1]",
                                        "[atm_ct_no_charge, z 8]", "[atm_ct_charge, z 5]", "[post_office, z 4]", "[banking_hubs_icon, z 3]", "[map_pin_person, z 12]" })
            {
                Assert.Contains(pin, map);
            }
            var details = AndroidHostRun.ScreenAfter(output, "tap Haymarket Post Office on 66 Haymarket");
            Assert.Contains("Haymarket Post Office\n0.49 miles away\n66 Haymarket", details);
            Assert.Contains("[Directions]", details);
            Assert.Contains("map: centre 51.5274,-0.1278", AndroidHostRun.ScreenAfter(output, "move 51.5274,-0.1278"));
            // After "turn 90" the user's pin carries the heading as a rotation.
            Assert.Contains("pin: (untitled) at 51.5274,-0.1278 [map_pin_person, z 12, rotation 90]", AndroidHostRun.LastScreen(output));
        }

        [Fact]
        public void SearchThisAreaShowsOnceTheMapIsDraggedOutOfTheSearchedAreaAndSearchesThere()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.ThroughStartUp.Concat(new[] { $"drag {Bath}", "tap Search area for access to cash" }), AndroidHostRun.At(London));

            // The button is hidden right after the first search, and dragging the map out of the
            // searched area shows it.
            Assert.DoesNotContain("[Search area for access to cash]", AndroidHostRun.ScreenAfter(output, "tap Yes"));
            Assert.Contains("[Search area for access to cash]", AndroidHostRun.ScreenAfter(output, $"drag {Bath}"));
            var screen = AndroidHostRun.LastScreen(output);
            // The search then runs around Bath, and no London row is left.
            Assert.Contains("3 Milsom Street", screen);
            Assert.DoesNotContain("Strand", screen);
        }

        [Fact]
        public void ListRowsShowEachTypeNearestFirstAndOpenTheirDetailsAndTheListExpandsAndCollapses()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.ThroughStartUp.Concat(new[]
                { "tap Access to Cash Results", "tap Banking Hub | London Craven Street", "tap-map" }), AndroidHostRun.At(London));

            var list = AndroidHostRun.ScreenAfter(output, "tap Yes");
            Assert.Contains("- Cash at the till (pay to Use) | Whitehall Convenience Store, Whitehall Convenience Store, 52 Whitehall | 0.40 miles away", list);
            Assert.Contains("- Post Office | Haymarket, 66 Haymarket | 0.49 miles away", list);
            Assert.Contains("- Banking Hub | London Craven Street, 80 Craven Street | 0.56 miles away", list);
            // The up arrow marks the collapsed list and the down arrow the expanded one, so
            // tapping the header toggles between them.
            Assert.Contains("<details_up_arrow.png>", list);
            Assert.Contains("<details_down_arrow.png>", AndroidHostRun.ScreenAfter(output, "tap Access to Cash Results"));
            var details = AndroidHostRun.ScreenAfter(output, "tap Banking Hub | London Craven Street");
            Assert.Contains("London Craven Street Banking Hub", details);
            Assert.Contains("80 Craven Street", details);
            // A tap on the map collapses the list again.
            Assert.Contains("<details_up_arrow.png>", AndroidHostRun.LastScreen(output));
        }

        [Fact]
        public void InTheBackgroundTheListenerStopsAndRestartsInTheForegroundAndAFilterChangeIsSaved()
        {
            var settings = AndroidHostRun.At(London);
            // Both runs share this home directory, which is where the filter change is kept
            // between them.
            var home = System.IO.Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            var output = AndroidHostRun.Start(AndroidHostRun.ThroughStartUp.Concat(new[]
                { "home", "move 51.5274,-0.1278", "open", "turn 90", "tap Menu and search filters", "tap Wheelchair access", "home" }), settings, home);

            // Without "always" permission the listener stops in the background; back in the
            // foreground it starts again, and so does the compass.
            Assert.Contains($"pin: (untitled) at {London} [map_pin_person", AndroidHostRun.ScreenAfter(output, "move 51.5274,-0.1278"));
            // Back in the foreground the pin jumps to the new position and has no rotation until
            // the turn that follows.
            Assert.Contains("pin: (untitled) at 51.5274,-0.1278 [map_pin_person, z 12]", AndroidHostRun.ScreenAfter(output, "open"));
            Assert.Contains("pin: (untitled) at 51.5274,-0.1278 [map_pin_person, z 12, rotation 90]", AndroidHostRun.ScreenAfter(output, "turn 90"));

            var restarted = AndroidHostRun.Start(new[] { "tap Menu and search filters" }, settings, home);
            // A fresh run with the same home shows the changed filter on and an untouched filter
            // still off.
            Assert.Contains("Wheelchair access\n(on)", restarted);
            Assert.Contains("Hearing loop\n(off)", restarted);
        }
    }
}
