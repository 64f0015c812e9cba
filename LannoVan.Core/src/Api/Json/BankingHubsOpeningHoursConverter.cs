/*
 * Reads one banking hub opening-hours object from JSON into a BankingHubsOpeningHours entity;
 * writing is not supported.
 */
using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    public class BankingHubsOpeningHoursConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All five keys must be present, because indexing a missing key yields null and calling
        /// ToObject on it throws; AmTo and PmFrom may hold JSON null. BankingHubId is not read and
        /// stays null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            var entity = new BankingHubsOpeningHours()
            {
                DayIndex = jsonObject["DayIndex"].ToObject<DayOfWeek>(),
                AmFrom = jsonObject["AmFrom"].ToObject<TimeSpan>(),
                AmTo = jsonObject["AmTo"].ToObject<TimeSpan?>(),
                PmFrom = jsonObject["PmFrom"].ToObject<TimeSpan?>(),
                PmTo = jsonObject["PmTo"].ToObject<TimeSpan>()
            };

            return entity;
        }

        public override bool CanConvert(Type objectType)
            => typeof(BankingHubsOpeningHours) == objectType;

        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Returning false makes Json.NET skip this converter when writing, so the serializer never
        /// reaches WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
