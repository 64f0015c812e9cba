/*
 * Deserializes hand-written locator JSON into AtmSearchResponse using the app's converters. It
 * checks that each result's Type picks its class and that fields and enum codes are mapped. Read
 * builds fresh serializer settings on every call and reads through a JsonTextReader. The second
 * test uses the parsed OpeningHours of a PostOffice to check IsOpenAtDateTime around the lunch
 * break and on a day with no hours.
 */
using System;
using System.IO;
using System.Linq;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Api.Json;
using LannoVan.Core.Api.Models;
using Newtonsoft.Json;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>
    /// The locator API's replies read through the app's converters, in a list written here after
    /// the one ApiClient registers with Banking Hubs shown.
    /// </summary>
    public class ApiJsonTests
    {
        static AtmSearchResponse Read(string json)
        {
            var settings = new JsonSerializerSettings();
            // Json.NET uses the first converter in this list whose CanConvert accepts a type, so
            // the order decides which converter handles a type that more than one could take.
            settings.Converters.Add(new LocationEntityConverter());
            settings.Converters.Add(new AtmConverter());
            settings.Converters.Add(new PostOfficeConverter());
            settings.Converters.Add(new PostOfficeOpeningHoursConverter());
            settings.Converters.Add(new BankingHubsConverter());
            settings.Converters.Add(new BankingHubsOpeningHoursConverter());
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                return JsonSerializer.CreateDefault(settings).Deserialize<AtmSearchResponse>(reader);
            }
        }

        /// <summary>
        /// Two days of hours. DayIndex 1 has a break from 12:30 to 13:30. DayIndex 2 has 00:00:00
        /// inner times, which the second test reads as no lunch break. No other day has an entry.
        /// </summary>
        const string Hours = "[{\"DayIndex\":1,\"AmFrom\":\"09:00:00\",\"AmTo\":\"12:30:00\",\"PmFrom\":\"13:30:00\",\"PmTo\":\"17:30:00\"}," +
                             "{\"DayIndex\":2,\"AmFrom\":\"09:00:00\",\"AmTo\":\"00:00:00\",\"PmFrom\":\"00:00:00\",\"PmTo\":\"17:30:00\"}]";

        [Fact]
        public void EachTypeIsReadIntoItsClass()
        {
            // One result of each Type. The ATM's deposit fields use letter codes that the
            // assertions below map to enums.
            var response = Read("{\"SearchResults\":[" +
                "{\"Type\":\"ATM\",\"Id\":\"A1\",\"Latitude\":51.5,\"Longitude\":-0.12,\"Title\":\"Bank\",\"Premises\":\"Shop\",\"WithdrawalCharge\":185,\"DepositCharge\":0," +
                "\"Audio\":true,\"FiverNotes\":false,\"Wheelchair\":true,\"PinManagement\":false,\"DepositCapability\":\"D\",\"DepositDenomination\":\"C\",\"DepositForeignCurrencies\":\"N\"}," +
                "{\"Type\":\"Post Office\",\"Id\":\"P1\",\"Latitude\":51.6,\"Longitude\":-0.1,\"LocationName\":\"High St\",\"Address1\":\"1 High St\",\"WheelChair\":true,\"StepFree\":false,\"Hearing\":true,\"VisualImpairment\":false,\"OpeningHours\":" + Hours + "}," +
                "{\"Type\":\"Banking Hub\",\"Id\":\"B1\",\"Latitude\":51.7,\"Longitude\":-0.2,\"LocationName\":\"Town\",\"UrlName\":\"town\",\"WheelChair\":false,\"StepFree\":true,\"Hearing\":false,\"VisualImpairment\":false,\"OpeningHours\":" + Hours + "}]}");

            var atm = Assert.IsType<Atm>(response.SearchResults[0]);
            // Casting Identity to string joins Type and Id with a slash, the form
            // LocationIdentity.TryParse reads back.
            Assert.Equal("ATM/A1", (string)atm.Identity);
            Assert.Equal(185, atm.WithdrawalCharge);
            // "D" is expected as DepositCapable and "C" as CoinsOnly.
            Assert.Equal(AtmDepositCapability.DepositCapable, atm.DepositCapability);
            Assert.Equal(AtmDepositDenomination.CoinsOnly, atm.DepositDenomination);
            Assert.True(atm.Audio);

            var postOffice = Assert.IsType<PostOffice>(response.SearchResults[1]);
            Assert.Equal("High St", postOffice.LocationName);
            Assert.Equal(51.6, postOffice.Latitude);
            Assert.Equal(2, postOffice.OpeningHours.Count);
            // DayIndex 1 maps to DayOfWeek.Monday, matching the enum's numbering, where Sunday is
            // 0.
            Assert.Equal(DayOfWeek.Monday, postOffice.OpeningHours[0].DayIndex);

            var hub = Assert.IsType<BankingHubs>(response.SearchResults[2]);
            Assert.Equal("town", hub.UrlName);
            Assert.True(hub.StepFree);
        }

        [Fact]
        public void OpeningHoursFollowTheLunchBreakAndTheDay()
        {
            // Single also proves that exactly one result was read, even with no coordinates or
            // name in the JSON.
            var postOffice = (PostOffice)Read("{\"SearchResults\":[{\"Type\":\"Post Office\",\"Id\":\"P1\",\"OpeningHours\":" + Hours + "}]}").SearchResults.Single();
            var monday = new DateTime(2026, 12, 14);

            // 10:00 falls in the morning span. 13:00 falls inside the 12:30–13:30 break. 13:30
            // itself counts as open. 18:00 is after 17:30.
            Assert.True(postOffice.IsOpenAtDateTime(monday.AddHours(10)));
            Assert.False(postOffice.IsOpenAtDateTime(monday.AddHours(13)));
            Assert.True(postOffice.IsOpenAtDateTime(monday.AddHours(13.5)));
            Assert.False(postOffice.IsOpenAtDateTime(monday.AddHours(18)));
            // Tuesday has no lunch break; Wednesday has no hours at all.
            Assert.True(postOffice.IsOpenAtDateTime(monday.AddDays(1).AddHours(13)));
            // Two days after DayIndex 1 has no entry in Hours, so the place is closed all day.
            Assert.False(postOffice.IsOpenAtDateTime(monday.AddDays(2).AddHours(10)));
        }
    }
}
