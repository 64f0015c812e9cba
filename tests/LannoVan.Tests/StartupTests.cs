/*
 * Runs the Android host end to end through AndroidHostRun, feeding it scripted taps and setting
 * dictionaries, and checks the printed screens, whose headers begin with "==". LastScreen picks
 * out the final screen, so assertions target where the run ended rather than anything shown on the
 * way.
 */
using System.Collections.Generic;
using Xunit;

namespace LannoVan.Tests
{
    public class StartupTests
    {
        [Fact]
        public void DisclosurePermissionAndTutorialLeadToTheMapAndALaterStartSearchesAtOnce()
        {
            // Both starts share this home folder, so the second start sees what the first one left
            // there.
            var home = System.IO.Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            var settings = AndroidHostRun.At("51.5074,-0.1278");
            var output = AndroidHostRun.Start(new[] { "tap Use my location", "tap Skip", "tap Yes" }, settings, home);

            Assert.StartsWith("== Use your location", output.TrimStart());
            Assert.Contains("== Quick start guide", output);
            var map = AndroidHostRun.LastScreen(output);
            Assert.Contains("== MapPage", map);
            // The map renderer's GoogleMap carries the user's pin.
            Assert.Contains("pin: (untitled) at 51.5074,-0.1278 [map_pin_person", map);
            Assert.Contains("[Find ATMs near your location]", map);

            // No disclosure or tutorial again: the map opens on the nearest locations, untouched.
            var later = AndroidHostRun.Start(new string[0], settings, home);
            Assert.StartsWith("== MapPage", later.TrimStart());
            Assert.Contains("- Northway Bank | Northway Bank branch, 3 Strand | 0.11 miles away", later);
        }

        [Fact]
        public void WithLocationDeniedTheMapStillShows()
        {
            // No home folder is passed here, and location permission is denied although a device
            // location is set.
            var output = AndroidHostRun.Start(new[] { "tap Use my location", "tap Skip", "tap Yes" },
                new Dictionary<string, string> { ["LANNOVAN_LOCATION_PERMISSION"] = "denied", ["LANNOVAN_DEVICE_LOCATION"] = "51.5074,-0.1278" });

            var map = AndroidHostRun.LastScreen(output);
            Assert.Contains("== MapPage", map);
            Assert.Contains("map: centre", map);
            // With permission denied, the set device location must not become the user's pin.
            Assert.DoesNotContain("map_pin_person", map);
        }

        [Fact]
        public void WithAScreenReaderTheTutorialIsTheAccessibleOne()
        {
            var output = AndroidHostRun.Start(new[] { "tap Not now", "tap Continue" },
                new Dictionary<string, string> { ["LANNOVAN_SCREEN_READER"] = "on" });

            Assert.Contains("You appear to be using a screen reader", output);
            // The accessible tutorial offers no Skip button, hence Continue rather than Skip in
            // the taps.
            Assert.DoesNotContain("[Skip]", output);
            Assert.Contains("== MapPage", AndroidHostRun.LastScreen(output));
        }
    }
}
