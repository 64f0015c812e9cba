/*
 * Reads one post office opening-hours object from JSON into a PostOfficeOpeningHours entity; it
 * cannot write.
 */
using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    public class PostOfficeOpeningHoursConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // All five keys are required, since a missing key gives a null token and calling
            // ToObject on it throws; AmTo and PmFrom may be JSON null. Example: an AmFrom of
            // "09:00:00" becomes nine hours. PostOfficeId is not read.
            var entity = new PostOfficeOpeningHours()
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
            => typeof(PostOfficeOpeningHours) == objectType;

        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Returning false stops Json.NET from calling WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
