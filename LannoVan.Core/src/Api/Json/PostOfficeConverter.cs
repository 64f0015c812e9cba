/*
 * Builds a PostOffice from a JSON object field by field, including the accessibility flags, and
 * passes OpeningHours to the serializer so that per-entry converters apply. It only reads and has
 * no writer.
 */
using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    public class PostOfficeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JObject.Load consumes the whole object from the reader, which Json.NET requires of a
            // converter before it carries on with the surrounding JSON.
            JObject jsonObject = JObject.Load(reader);

            // Id, Latitude and Longitude are left unset here; LocationEntityConverter assigns them
            // when it is the caller. A missing OpeningHours key throws, because ToObject is then
            // called on null.
            var entity = new PostOffice()
            {
                Address1 = jsonObject.Value<string>("Address1"),
                Address2 = jsonObject.Value<string>("Address2"),
                Address3 = jsonObject.Value<string>("Address3"),
                Address4 = jsonObject.Value<string>("Address4"),
                Address5 = jsonObject.Value<string>("Address5"),
                PostCode = jsonObject.Value<string>("PostCode"),
                LocationName = jsonObject.Value<string>("LocationName"),
                OpeningHours = jsonObject["OpeningHours"].ToObject<System.Collections.Generic.List<PostOfficeOpeningHours>>(serializer),
                Type = jsonObject.Value<string>("Type"),
                StepFree = jsonObject.Value<bool>("StepFree"),
                HearingLoop = jsonObject.Value<bool>("Hearing"),
                VisualImpairment = jsonObject.Value<bool>("VisualImpairment"),
                WheelChair = jsonObject.Value<bool>("WheelChair")
            };

            return entity;
        }

        public override bool CanConvert(Type objectType)
            => typeof(PostOffice) == objectType;

        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// With CanWrite false, Json.NET never routes serialization through WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
