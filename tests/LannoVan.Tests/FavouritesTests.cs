/*
 * Tests the favourites store against a fresh SQLite file: its capacity, the round trip of each
 * location type through its tables, the opening-hours text of the detail view models, and one list
 * row and pin per favourite at a shared spot. Every test gets its database from MigratedDatabase,
 * which updates the schema and validates records before it returns the connection. xUnit makes a
 * new instance for each test, so each test has its own file, and Dispose deletes that file after
 * resetting the connection pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Database;
using LannoVan.Core.Maps;
using LannoVan.Core.ViewModels;
using LannoVan.Core.ViewModels.Details;
using LannoVan.Droid.Maps;
using SQLite;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>The favourites store, and the opening hours that details show for them.</summary>
    public class FavouritesTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test instance's file apart from the files of tests running
        /// at the same time.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), "lannovan-" + Guid.NewGuid() + ".db3");

        public void Dispose()
        {
            // Pooled connections can still hold the file, so the pool is reset before the file is
            // deleted.
            SQLiteAsyncConnection.ResetPool();
            File.Delete(path);
        }

        async Task<SQLiteAsyncConnection> MigratedDatabase()
        {
            var connection = new SQLiteAsyncConnection(path, storeDateTimeAsTicks: true);
            // The schema is brought up to date before records are validated, so validation runs
            // against the current tables.
            await DatabaseInitializer.UpdateIfOutdated(connection);
            await DatabaseInitializer.ValidateRecords(connection);
            return connection;
        }

        /// <summary>
        /// Every string field is filled, with empty strings where there is no value, and only the
        /// Id varies, so each ATM this builds sits at the same position with the same details.
        /// </summary>
        static Atm Atm(string id) => new Atm { Type = "ATM", Id = id, Latitude = 51.5, Longitude = -0.12, Title = "Bank", Premises = "Branch", Street = "1 High St",
            Address = "", County = "", PostCode = "SW1A 1AA", Town = "London", Country = "UK", WithdrawalCharge = 185, DepositCapability = AtmDepositCapability.WithdrawDepositCapable,
            DepositDenomination = AtmDepositDenomination.NotesAndCoins, Currency1 = "GBP", Currency2 = "", Currency3 = "", Currency4 = "", Currency5 = "", Location = "" };

        /// <summary>
        /// Turns each day tuple into one opening-hours row of type T and parses each time with
        /// TimeSpan.Parse: "12:30" gives 12 h 30 min, and "23:59:59" keeps its seconds.
        /// </summary>
        static List<T> Hours<T>(params (DayOfWeek Day, string AmFrom, string AmTo, string PmFrom, string PmTo)[] days) where T : BaseOpeningHours, new() =>
            days.Select(d => new T { DayIndex = d.Day, AmFrom = TimeSpan.Parse(d.AmFrom), AmTo = TimeSpan.Parse(d.AmTo), PmFrom = TimeSpan.Parse(d.PmFrom), PmTo = TimeSpan.Parse(d.PmTo) }).ToList();

        [Fact]
        public async Task TwentyFavouritesIsTheMost()
        {
            var favourites = await FavouritesRepository.LoadFromDatabase(await MigratedDatabase());

            // Fills the store to its limit; each add below the limit returns true.
            for (var i = 0; i < FavouritesRepository.MaxFavouriteAtms; i++)
            {
                Assert.True(favourites.Set(Atm("A" + i), true));
            }

            Assert.True(favourites.IsFull());
            // Once the store is full a new favourite is refused, but removing A0 returns true and
            // frees the slot that A20 then takes.
            Assert.False(favourites.Set(Atm("A20"), true));
            Assert.True(favourites.Set(Atm("A0"), false));
            Assert.True(favourites.Set(Atm("A20"), true));
        }

        [Fact]
        public async Task EachShownTypeIsWrittenToItsTablesAndReadBack()
        {
            var connection = await MigratedDatabase();
            var favourites = await FavouritesRepository.LoadFromDatabase(connection);
            var hours = (DayOfWeek.Monday, "09:00", "12:30", "13:30", "17:30");
            favourites.Add(Atm("A1"));
            favourites.Add(new PostOffice { Type = "Post Office", Id = "P1", LocationName = "High St", Address1 = "1 High St", Address2 = "", Address3 = "", Address4 = "",
                Address5 = "", PostCode = "SW1A 1AA", WheelChair = true, OpeningHours = Hours<PostOfficeOpeningHours>(hours) });
            favourites.Add(new BankingHubs { Type = "Banking Hub", Id = "H1", LocationName = "Town", Address1 = "2 High St", Address2 = "", Address3 = "", Address4 = "",
                Address5 = "", PostCode = "SW1A 1AB", UrlName = "town", OpeningHours = Hours<BankingHubsOpeningHours>(hours) });
            // The same connection writes and then reads, so the second load sees what was just
            // saved.
            await favourites.SaveToDatabase(connection);

            // Each location is keyed by its Identity as a string, made of type, slash and Id, as
            // in "ATM/A1".
            var read = (await FavouritesRepository.LoadFromDatabase(connection)).ToDictionary(l => (string)l.Identity);

            // The keys are sorted before the comparison, so the order in which the store loads the
            // three types does not matter.
            Assert.Equal(new[] { "ATM/A1", "Banking Hub/H1", "Post Office/P1" }, read.Keys.OrderBy(k => k));
            var atm = (Atm)read["ATM/A1"];
            Assert.Equal(185, atm.WithdrawalCharge);
            Assert.Equal(AtmDepositCapability.WithdrawDepositCapable, atm.DepositCapability);
            Assert.Equal(AtmDepositDenomination.NotesAndCoins, atm.DepositDenomination);
            var postOffice = (PostOffice)read["Post Office/P1"];
            Assert.Equal("High St", postOffice.LocationName);
            Assert.Equal(TimeSpan.Parse("12:30"), postOffice.OpeningHours.Single().AmTo);
            Assert.Equal("town", ((BankingHubs)read["Banking Hub/H1"]).UrlName);
            Assert.Equal(TimeSpan.Parse("17:30"), ((BankingHubs)read["Banking Hub/H1"]).OpeningHours.Single().PmTo);
        }

        [Fact]
        public async Task OpeningHoursSayWhenTheLocationIsNextOpen()
        {
            var favourites = await FavouritesRepository.LoadFromDatabase(await MigratedDatabase());
            // Today's weekday is taken in the Europe/London zone, and later is two days on with
            // wrap-around: Friday (5) plus 2 gives 7, and 7 % 7 gives Sunday (0).
            var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/London")).DayOfWeek;
            var later = (DayOfWeek)(((int)today + 2) % 7);
            // Builds a detail view model with a default position, a NaN distance and fresh
            // settings, and reads only its opening-hours text.
            string Text(PostOffice postOffice) =>
                new PostOfficeDetailViewModel(postOffice, default, float.NaN, new AtmSettingsViewModel(), favourites, new LocationImageResolver()).OpeningHoursText;
            PostOffice Open(params (DayOfWeek, string, string, string, string)[] days) => new PostOffice { Type = "Post Office", Id = "P1", OpeningHours = Hours<PostOfficeOpeningHours>(days) };

            // Closed today: the next day with hours, with or without a lunch break.
            Assert.Equal($"Closed. Open {later} 09:00—12:30, 13:30—17:30", Text(Open((later, "09:00", "12:30", "13:30", "17:30"))));
            // AmTo and PmFrom both at 00:00 mean no lunch break, so the day reads as one range,
            // 10:00—16:00.
            Assert.Equal($"Closed. Open {later} 10:00—16:00", Text(Open((later, "10:00", "00:00", "00:00", "16:00"))));
            // Open all day today.
            Assert.Equal("Open today 00:00—23:59", Text(Open((today, "00:00", "00:00", "00:00", "23:59:59"))));
            // One zero break time is no break too, for each type with opening hours.
            var oneZero = Hours<PostOfficeOpeningHours>((today, "00:00", "00:00", "12:00", "23:59:59"));
            // Here only AmTo is zero, with PmFrom at 12:00, and the text still shows one range;
            // 23:59:59 is shown to the minute as 23:59.
            Assert.Equal("Open today 00:00—23:59", Text(new PostOffice { Type = "Post Office", Id = "P1", OpeningHours = oneZero }));
            Assert.Equal("Open today 00:00—23:59", new BankingHubsDetailViewModel(new BankingHubs { Type = "Banking Hub", Id = "H1",
                OpeningHours = Hours<BankingHubsOpeningHours>((today, "00:00", "00:00", "12:00", "23:59:59")) },
                default, float.NaN, new AtmSettingsViewModel(), favourites, new LocationImageResolver()).OpeningHoursText);
            // This type's row has its zero in PmFrom instead of AmTo, and it still reads as one
            // range.
            Assert.Equal("Open today 00:00—23:59", new JalmelioCashbackPointDetailViewModel(new JalmelioCashbackPoint { Type = "Jalmelio Cashback Point", Id = "J1",
                OpeningHours = Hours<JalmelioCashbackPointOpeningHours>((today, "00:00", "12:00", "00:00", "23:59:59")) },
                default, float.NaN, new AtmSettingsViewModel(), favourites, new LocationImageResolver()).OpeningHoursText);
        }

        [Fact]
        public async Task TwoFavouritesAtOnePlaceHaveARowAndAPinEach()
        {
            var favourites = await FavouritesRepository.LoadFromDatabase(await MigratedDatabase());
            // Both ATMs come from the Atm helper and differ only in Id, so they share one
            // position.
            favourites.Add(Atm("A1"));
            favourites.Add(Atm("A2"));

            // The adapter gives one row per favourite, even though the two are at the same place.
            Assert.Equal(2, new FavouritesListAdapter(favourites, location => null).Count());
            var resolver = new LocationImageResolver();
            // Pins built from the first and the last favourite must not compare equal, so each
            // location keeps its own pin.
            Assert.NotEqual(new LocationPin(favourites.First(), resolver), new LocationPin(favourites.Last(), resolver));
        }
    }
}
