/*
 * Runs the app end to end through the sidebar's jobs: filters and their effect on the search,
 * operators fetched from the server, distance units and alert permission, the tutorial again, and
 * the advice and about pages. AtTheMap builds scripts that begin at the map, and two tests restart
 * with the same home directory to show what is kept between runs.
 */
using System.IO;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>The sidebar's jobs: filters, operators, settings, the tutorial again, advice and about.</summary>
    public class SidebarJobTests
    {
        const string London = "51.5074,-0.1278";

        [Fact]
        public void FiltersRerunTheSearchShowWhatTheyDisableAndAreKept()
        {
            // This home directory is shared with the second run below, so the saved filters can be
            // read back there.
            var home = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Menu and search filters", "tap Balance enquiry", "tap Balance enquiry",
                "tap Free to use", "tap Post Offices", "tap PIN services", "tap Close menu"), AndroidHostRun.At(London), home);

            // A balance enquiry filter greys out cash at the till, while the switch still shows as
            // on.
            Assert.Contains("Cash at the till\n(on) (disabled)", AndroidHostRun.ScreenAfter(output, "tap Balance enquiry"));
            var sidebar = AndroidHostRun.ScreenAfter(output, "tap PIN services");
            // PIN services greys out post offices, already off after their own tap, and banking
            // hubs, which still show as on.
            Assert.Contains("Post Offices\n(off) (disabled)", sidebar);
            Assert.Contains("Banking Hubs\n(on) (disabled)", sidebar);
            // After the menu closes, the search runs again with the new filters, and among the
            // rows checked only the bank's ATM row is left.
            var map = AndroidHostRun.LastScreen(output);
            Assert.Contains("- Northway Bank | Northway Bank branch, 3 Strand", map);
            Assert.DoesNotContain("Whitehall Newsagent", map);
            Assert.DoesNotContain("Post Office", map);
            Assert.DoesNotContain("Banking Hub", map);

            var restarted = AndroidHostRun.Start(new[] { "tap Menu and search filters" }, AndroidHostRun.At(London), home);
            // The second run, sharing the home directory, shows the chosen filters still on and an
            // untouched one off.
            Assert.Contains("Free to use\n(on)", restarted);
            Assert.Contains("PIN services\n(on)", restarted);
            Assert.Contains("Audio\n(off)", restarted);
        }

        [Fact]
        public void OperatorsComeFromTheServerAndRestrictTheSearch()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Menu and search filters", "tap Operators", "tap Harbour Savings", "tap Millstone Bank", "tap Deselect all",
                "tap Harbour Savings", "back"), AndroidHostRun.At(London));

            // The operator list comes from the server in alphabetical order, with every operator
            // off at first.
            Assert.Contains("== Operators to filter by\n- Fernwick Building Society (off)\n- Harbour Savings (off)\n- Kestrel Cash Services (off)\n- Millstone Bank (off)\n- Northway Bank (off)",
                AndroidHostRun.ScreenAfter(output, "tap Operators"));
            // The header counts the chosen operators and offers to deselect them.
            Assert.Contains("== 2 Filters selected\n[Deselect all]", AndroidHostRun.ScreenAfter(output, "tap Millstone Bank"));
            // Deselect all turns every operator off, and then only one is tapped back on.
            Assert.Contains("- Millstone Bank (off)", AndroidHostRun.ScreenAfter(output, "tap Deselect all"));
            // Back on the map, only that operator's ATM rows remain, while the post office row is
            // kept.
            var map = AndroidHostRun.LastScreen(output);
            Assert.Contains("- Harbour Savings | Harbour Savings branch, 17 Charing Cross Road", map);
            Assert.DoesNotContain("Northway Bank", map);
            Assert.DoesNotContain("Millstone Bank", map);
            Assert.Contains("- Post Office | Haymarket", map);
        }

        [Fact]
        public void DistanceUnitsChangeTheListAndAlertsNeedAlwaysPermission()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Menu and search filters", "tap Settings", "tap Kilometers", "back",
                "tap Menu and search filters", "tap Settings", "tap Show alerts", "tap Change Permissions", "tap Show alerts"), AndroidHostRun.At(London));

            // The row that the map tests show as 0.11 miles reads 0.17 kilometers after the
            // switch.
            Assert.Contains("- Northway Bank | Northway Bank branch, 3 Strand | 0.17 kilometers away", AndroidHostRun.ScreenAfter(output, "back"));
            // Turning alerts on asks to use the location; with the default permission the switch
            // ends on.
            Assert.Contains("== alert: Use your location", output);
            Assert.Contains("withdrawals or deposits.\n(on)", AndroidHostRun.LastScreen(output));

            var settings = AndroidHostRun.At(London);
            settings["LANNOVAN_LOCATION_PERMISSION"] = "when-in-use";
            // With only when-in-use permission the switch stays off, and the app opens its own
            // page in the system settings.
            var whenInUse = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Menu and search filters", "tap Settings", "tap Show alerts", "tap Change Permissions"), settings);
            var afterPrompt = AndroidHostRun.LastScreen(whenInUse);
            Assert.Contains("withdrawals or deposits.\n(off)", afterPrompt);
            Assert.Contains("intent: android.settings.APPLICATION_DETAILS_SETTINGS package:com.telretec.atmlocator", afterPrompt);
        }

        [Fact]
        public void TheTutorialAgainIsTheAccessibleOneWithAScreenReaderAndEndsOnTheMap()
        {
            // Opened from the sidebar, the guide starts at its first page, and Skip returns to the
            // map.
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Menu and search filters", "tap Quick start guide", "tap Skip"), AndroidHostRun.At(London));
            Assert.Contains("== Quick start guide\n<ob0.png>\nThe Fernway Cash Locator", AndroidHostRun.ScreenAfter(output, "tap Quick start guide"));
            Assert.Contains("== MapPage", AndroidHostRun.LastScreen(output));

            var settings = AndroidHostRun.At(London);
            settings["LANNOVAN_SCREEN_READER"] = "on";
            // With a screen reader the start-up steps differ, and the guide opened from the
            // sidebar is the accessible one, which Continue leaves for the map.
            var accessible = AndroidHostRun.Start(new[] { "tap Use my location", "tap Continue", "tap Menu and search filters", "tap Quick start guide", "tap Continue" }, settings);
            Assert.Contains("You appear to be using a screen reader", AndroidHostRun.ScreenAfter(accessible, "tap Quick start guide"));
            Assert.Contains("== MapPage", AndroidHostRun.LastScreen(accessible));
        }

        [Fact]
        public void AdviceAndAboutOpenInTheAppAndLinksElsewhereInTheLauncher()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Menu and search filters", "tap Advice and guidance", "tap https://elsewhere.example/page", "back",
                "tap Menu and search filters", "tap About"), AndroidHostRun.At(London));

            // Advice opens as a web page inside the app.
            Assert.Contains("== Advice and guidance\nweb: https://www.northway.example/mobile-application/apps-advice-and-guidance", AndroidHostRun.ScreenAfter(output, "tap Advice and guidance"));
            // A link to another site leaves the in-app page as it was and goes to the launcher as
            // a VIEW intent.
            var link = AndroidHostRun.ScreenAfter(output, "tap https://elsewhere.example/page");
            Assert.Contains("web: https://www.northway.example/mobile-application/apps-advice-and-guidance", link);
            Assert.Contains("intent: android.intent.action.VIEW https://elsewhere.example/page", link);
            // About opens inside the app in the same way.
            Assert.Contains("web: https://www.northway.example/mobile-application/apps-about-us", AndroidHostRun.LastScreen(output));
        }
    }
}
