/*
 * Drives the app from first start to the map and checks detail sheets, favourites, directions and
 * feedback through the text AndroidHostRun returns. ScreenAfter picks the screen after a given
 * tap, and LastScreen picks the final one. The favourite tests share one temp home across several
 * runs so that saved favourites carry over. One test points the API at a FakeLocatorServer to
 * change what the server returns at start.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>Details, favourites, directions and feedback.</summary>
    public class DetailJobTests
    {
        const string London = "51.5074,-0.1278";

        [Fact]
        public void DetailsOfEachTypeShowTheirFactsAndLinksAndClose()
        {
            // The "back" steps after each ATM link return to the map before the next result is
            // tapped. The final "tap-map" should close the open details.
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Fernwick Building Society on 10 Whitehall", "tap Other charges may apply", "back", "back",
                "tap Post Office | Haymarket", "tap Everyday banking at the Post Office", "tap Haymarket Post Office",
                "tap Banking Hub | London Craven Street", "tap Find out more about Banking Hubs", "tap-map"), AndroidHostRun.At(London));

            var atm = AndroidHostRun.ScreenAfter(output, "tap Fernwick Building Society on 10 Whitehall");
            Assert.Contains("Fernwick Building Society\n0.15 miles away\n10 Whitehall\nLondon\nGreater London\nSW1A 2BP\nSurcharge of £1.85 for LINK Sterling Cash Withdrawals.", atm);
            Assert.Contains("== Other charges may apply\nweb: https://www.northway.example/consumers/charges", AndroidHostRun.ScreenAfter(output, "tap Other charges may apply"));
            // Searching from the last "back" checks that the list screen shows again with a
            // neighbouring ATM.
            Assert.Contains("- Northway Bank | Northway Bank branch, 3 Strand", output.Substring(output.LastIndexOf("> back")));
            var postOffice = AndroidHostRun.ScreenAfter(output, "tap Post Office | Haymarket");
            // The status text depends on the current day and time, so the pattern accepts each
            // wording before the same two spans.
            Assert.Matches(new Regex(@"SW1A 1AN\n(Open today|Closed\. Open (later today|\w+day)) 09:00—12:30, 13:30—17:30\n"), postOffice);
            Assert.Contains("intent: android.intent.action.VIEW https://www.postoffice.co.uk/everydaybanking", AndroidHostRun.ScreenAfter(output, "tap Everyday banking at the Post Office"));
            // Tapping the location's name opens no screen with a Directions button.
            Assert.DoesNotContain("[Directions]", AndroidHostRun.ScreenAfter(output, "tap Haymarket Post Office"));
            Assert.Contains("London Craven Street Banking Hub\n0.56 miles away", AndroidHostRun.ScreenAfter(output, "tap Banking Hub | London Craven Street"));
            Assert.Contains("intent: android.intent.action.VIEW https://www.cashaccess.co.uk/hubs/london-craven-street/", AndroidHostRun.ScreenAfter(output, "tap Find out more about Banking Hubs"));
            // A tap on the map closes the details.
            Assert.DoesNotContain("London Craven Street Banking Hub\n0.56 miles away", AndroidHostRun.LastScreen(output));
        }

        [Fact]
        public void AFavouriteIsSavedUntilTheUserRemovesIt()
        {
            var home = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            // The map page is left for settings and back before the favourite is taken off and
            // put back in the favourites list, which then has one pin for it.
            var first = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Fernwick Building Society on 10 Whitehall", "tap Favourite", "tap Fernwick Building Society",
                "tap Menu and search filters", "tap Settings", "back", "tap Menu and search filters", "tap Favourites", "tap Fernwick Building Society on 10 Whitehall",
                "tap Favourite", "tap Favourite"), AndroidHostRun.At(London), home);
            // Before the first tap on Favourite, the detail shows the unfilled icon.
            Assert.Contains("[Favourite] <FavouriteUnfilled.png>", AndroidHostRun.ScreenAfter(first, "tap Fernwick Building Society on 10 Whitehall"));
            var last = AndroidHostRun.LastScreen(first);
            Assert.Contains("[Favourite] <FavouriteFilled.png>", last);
            // Exactly one pin after the remove-and-add cycle means re-adding the favourite does
            // not duplicate it on the map.
            Assert.Single(Regex.Matches(last, "pin: Fernwick Building Society on 10 Whitehall"));

            // The second run has the same home, so the favourite saved in the first run is listed.
            // This run's final tap removes it.
            var second = AndroidHostRun.Start(new[] { "tap Menu and search filters", "tap Favourites", "tap Fernwick Building Society on 10 Whitehall", "tap Favourite" },
                AndroidHostRun.At(London), home);
            Assert.Contains("Your favourite locations\n- Fernwick Building Society | Whitehall Newsagent, 10 Whitehall | 0.15 miles away", AndroidHostRun.ScreenAfter(second, "tap Favourites"));
            Assert.Contains("[Favourite] <FavouriteUnfilled.png>", AndroidHostRun.LastScreen(second));

            var third = AndroidHostRun.Start(new[] { "tap Menu and search filters", "tap Favourites" }, AndroidHostRun.At(London), home);
            // The third run finds no favourites, which proves that the removal was saved.
            Assert.Contains("== alert: No favourite locations", AndroidHostRun.LastScreen(third));
        }

        [Fact]
        public void FavouritesAreRefreshedFromTheServerAtStart()
        {
            var home = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            // Saves two favourites, the ATM and the Haymarket location, for the refresh at the
            // next start to update.
            AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Fernwick Building Society on 10 Whitehall", "tap Favourite", "tap Fernwick Building Society",
                "tap Post Office | Haymarket", "tap Favourite"), AndroidHostRun.At(London), home);

            // The server now knows the ATM by a new premises name, and no longer has the Post Office.
            var renamed = "{\"SearchResults\":[{\"Type\":\"ATM\",\"Id\":\"A101\",\"Latitude\":51.50882,\"Longitude\":-0.13038,\"Title\":\"Fernwick Building Society\"," +
                "\"Premises\":\"Whitehall Corner Shop\",\"Street\":\"10 Whitehall\",\"Address\":\"\",\"County\":\"Greater London\",\"PostCode\":\"SW1A 2BP\",\"Town\":\"London\"," +
                "\"Country\":\"United Kingdom\",\"WithdrawalCharge\":185,\"DepositCharge\":0,\"Audio\":false,\"FiverNotes\":false,\"Wheelchair\":true,\"PinManagement\":false," +
                "\"DepositCapability\":\"U\",\"DepositDenomination\":\"U\",\"DepositForeignCurrencies\":\"N\",\"Currency1\":\"GBP\",\"Currency2\":\"\",\"Currency3\":\"\"," +
                "\"Currency4\":\"\",\"Currency5\":\"\",\"Location\":\"Internal\"}]}";
            // Every path except RetrieveInstitutionNames gets the renamed reply, holding only the
            // ATM under its new premises name.
            using (var server = new FakeLocatorServer(path => path.EndsWith("RetrieveInstitutionNames") ? (200, "[]") : (200, renamed)))
            {
                var settings = AndroidHostRun.At(London);
                // Only the locator API is replaced. The maps URL still points at LocatorServerRun.
                settings["LANNOVAN_API_URL"] = server.Url;
                var output = AndroidHostRun.Start(new[] { "tap Menu and search filters", "tap Favourites" }, settings, home);

                var favourites = AndroidHostRun.LastScreen(output);
                Assert.Contains("Your favourite locations\n- Fernwick Building Society | Whitehall Corner Shop, 10 Whitehall", favourites);
                // The favourite the server no longer returns is dropped from the list.
                Assert.DoesNotContain("Haymarket", favourites);
            }
        }

        [Fact]
        public void DirectionsOpenTheDevicesMapsApp()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Free to use Cash at the till on 45 Strand", "tap Directions"), AndroidHostRun.At(London));

            // A geo intent that repeats the coordinates in the query, with the label's spaces
            // encoded as %20.
            Assert.Contains("intent: android.intent.action.VIEW geo:51.51233,-0.13001?q=51.51233,-0.13001(Cash%20location%20-%20Cash%20at%20the%20till)", AndroidHostRun.LastScreen(output));
        }

        [Fact]
        public void FeedbackOpensTheAtmsFeedbackPageOrThePostOfficeContactPage()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.AtTheMap("tap Fernwick Building Society on 10 Whitehall", "tap Feedback", "back", "back",
                "tap Post Office | Haymarket", "tap Feedback"), AndroidHostRun.At(London));

            // The ATM's feedback page carries its Id in the AtmId query parameter, while the other
            // location type opens an external contact page.
            Assert.Contains("== Feedback\nweb: https://www.northway.example/mobile-application/apps-feedback-page?AtmId=A101", AndroidHostRun.ScreenAfter(output, "tap Feedback"));
            Assert.Contains("intent: android.intent.action.VIEW https://www.postoffice.co.uk/contact-us", AndroidHostRun.LastScreen(output));
        }
    }
}
