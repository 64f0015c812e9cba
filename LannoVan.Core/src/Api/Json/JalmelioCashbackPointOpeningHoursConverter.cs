/*
 * Reads a single cashback-point opening-hours object from JSON into its entity; it only reads and
 * has no writer.
 */
using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    public class JalmelioCashbackPointOpeningHoursConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // Every key must exist, because a missing one makes the indexer return null and
            // ToObject then throws; AmTo and PmFrom may be JSON null. A DayIndex of 6 becomes
            // Saturday, since DayOfWeek counts from Sunday as 0. The owning point's id is not
            // read.
            var entity = new JalmelioCashbackPointOpeningHours()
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
            => typeof(JalmelioCashbackPointOpeningHours) == objectType;

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
