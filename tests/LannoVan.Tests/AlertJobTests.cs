/*
 * Runs the app through AndroidHostRun with a favourite ATM saved and alerts switched on, then
 * checks which notification lines the output shows and what the FavouriteAtms table in the run's
 * home folder holds. Tests that read the database afterwards make their own temp home, so the file
 * is still there once the run ends. Between runs, LastNotifiedTicks and SetLastNotified open
 * LannoVan.db3 directly to read or backdate the favourite's LastNotified ticks. The last test
 * checks LocationIdentity parsing on its own, without starting the app.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LannoVan.Core.Api.ValueObjects;
using SQLite;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>Alerts near favourites, and opening a favourite from its notification.</summary>
    public class AlertJobTests
    {
        /// <summary>
        /// Device positions as latitude,longitude. Each run starts at London, and the tests expect
        /// a move to NextToTheFavourite to bring the device near the saved ATM.
        /// </summary>
        const string London = "51.5074,-0.1278";
        const string NextToTheFavourite = "51.5087,-0.1304";
        /// <summary>
        /// The exact line the host prints for the alert. Count looks for it, so a repeated alert
        /// shows up as a count above one.
        /// </summary>
        const string Notified = "notification: Nearby ATM at Whitehall Newsagent - Tap to see details";

        /// <summary>A first start that saves a favourite ATM and turns alerts on, with "always" location.</summary>
        static readonly string[] FavouriteWithAlerts = AndroidHostRun.ThroughStartUp.Concat(new[]
        {
            "tap Fernwick Building Society on 10 Whitehall", "tap Favourite", "tap Fernwick Building Society",
            "tap Menu and search filters", "tap Settings", "tap Show alerts", "tap Change Permissions", "tap Show alerts", "back"
        }).ToArray();

        /// <summary>
        /// Regex.Escape makes characters such as '.' match literally. The result counts
        /// non-overlapping matches and is 0 when the text is absent.
        /// </summary>
        static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        /// <summary>
        /// A101 is the Id of the saved ATM, and the ticks are stored as a long.
        /// </summary>
        static long LastNotifiedTicks(string home)
        {
            using (var connection = new SQLiteConnection(Path.Combine(home, "LannoVan.db3")))
            {
                return connection.ExecuteScalar<long>("SELECT LastNotified FROM FavouriteAtms WHERE Id = ?", "A101");
            }
        }

        /// <summary>
        /// Stores utc.Ticks, the same unit LastNotifiedTicks reads back as a UTC DateTime.
        /// </summary>
        static void SetLastNotified(string home, DateTime utc)
        {
            using (var connection = new SQLiteConnection(Path.Combine(home, "LannoVan.db3")))
            {
                connection.Execute("UPDATE FavouriteAtms SET LastNotified = ? WHERE Id = ?", utc.Ticks, "A101");
            }
        }

        [Fact]
        public void NearAFavouriteInTheBackgroundOneNotificationOpensIt()
        {
            var home = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            // The app goes to the background with "home", then approaches the favourite, leaves
            // and approaches again. The final "notification" taps the alert.
            var output = AndroidHostRun.Start(FavouriteWithAlerts.Concat(new[]
                { "home", $"move {NextToTheFavourite}", $"move {London}", $"move {NextToTheFavourite}", "notification" }), AndroidHostRun.At(London), home);

            Assert.Contains(Notified, AndroidHostRun.ScreenAfter(output, $"move {NextToTheFavourite}"));
            // A single match in the whole output proves that the second approach in the same run
            // did not alert again.
            Assert.Equal(1, Count(output, Notified));
            // LastNotified must have been written during this run, no more than five minutes
            // before the check.
            Assert.InRange(new DateTime(LastNotifiedTicks(home), DateTimeKind.Utc), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
            var opened = AndroidHostRun.LastScreen(output);
            Assert.Contains("Fernwick Building Society\n", opened);
            Assert.Contains("[Favourite] <FavouriteFilled.png>", opened);
        }

        [Fact]
        public void NoAlertInTheForegroundNorOnceAlertsAreOff()
        {
            // The first two moves happen in the foreground. Alerts are switched off before the app
            // goes home and approaches again, so neither phase should notify.
            var output = AndroidHostRun.Start(FavouriteWithAlerts.Concat(new[]
            {
                $"move {NextToTheFavourite}", $"move {London}",
                "tap Menu and search filters", "tap Settings", "tap Show alerts", "back", "home", $"move {NextToTheFavourite}"
            }), AndroidHostRun.At(London));

            // "(off)" after the setting's text confirms that the second tap turned alerts off
            // rather than on.
            Assert.Contains("withdrawals or deposits.\n(off)", AndroidHostRun.ScreenAfter(output, "tap Show alerts"));
            Assert.DoesNotContain("notification:", output);
        }

        [Fact]
        public void AFavouriteIsAlertedAgainOnlyAfterADay()
        {
            var home = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            var nearAgain = new[] { "home", $"move {NextToTheFavourite}" };
            // This run only saves the favourite with alerts. The later runs reuse its home and
            // database.
            AndroidHostRun.Start(FavouriteWithAlerts, AndroidHostRun.At(London), home);
            // Later starts can't reach the server, so the saved favourite, and when it was last
            // notified, stay as they are.
            var offline = AndroidHostRun.At(London);
            offline["LANNOVAN_API_URL"] = "http://127.0.0.1:9";

            // 23 hours ago is still inside one day, so the approach must stay silent.
            SetLastNotified(home, DateTime.UtcNow.AddHours(-23));
            Assert.DoesNotContain("notification:", AndroidHostRun.Start(nearAgain, offline, home));

            // 25 hours ago is past one day, so exactly one alert is expected.
            SetLastNotified(home, DateTime.UtcNow.AddHours(-25));
            Assert.Equal(1, Count(AndroidHostRun.Start(nearAgain, offline, home), Notified));
        }

        [Fact]
        public void RegionIdsAreTheFavouritesIdentities()
        {
            // The assertions expect the text before the first slash to be the type and the rest to
            // be the id, e.g. "ATM/A/1" gives Id "A:1". A bare id with no slash fails to parse.
            Assert.True(LocationIdentity.TryParse("Post Office/P109", out var postOffice));
            Assert.Equal(new LocationIdentity("Post Office", "P109"), postOffice);
            Assert.True(LocationIdentity.TryParse("ATM/A/1", out var nested));
            Assert.Equal("A:1", nested.Id);
            Assert.False(LocationIdentity.TryParse("A101", out _));
        }
    }
}
