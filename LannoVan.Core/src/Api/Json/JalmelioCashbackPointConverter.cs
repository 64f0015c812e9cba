/*
 * Builds a JalmelioCashbackPoint from a JSON object key by key, and hands the OpeningHours array
 * to the serializer so that its own converters apply to each entry. Writing is not supported.
 */
using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    public class JalmelioCashbackPointConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Id, Latitude and Longitude are not read here; when this converter is reached from
        /// LocationEntityConverter, that converter sets them afterwards. A missing OpeningHours key
        /// throws, since ToObject is then called on null, while a missing string key just yields
        /// null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            var entity = new JalmelioCashbackPoint()
            {
                Address1 = jsonObject.Value<string>("Address1"),
                Address2 = jsonObject.Value<string>("Address2"),
                Address3 = jsonObject.Value<string>("Address3"),
                Address4 = jsonObject.Value<string>("Address4"),
                Address5 = jsonObject.Value<string>("Address5"),
                PostCode = jsonObject.Value<string>("PostCode"),
                LocationName = jsonObject.Value<string>("LocationName"),
                OpeningHours = jsonObject["OpeningHours"].ToObject<System.Collections.Generic.List<JalmelioCashbackPointOpeningHours>>(serializer),
                Type = jsonObject.Value<string>("Type")
            };

            return entity;
        }

        public override bool CanConvert(Type objectType)
            => typeof(JalmelioCashbackPoint) == objectType;

        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Returning false keeps Json.NET from calling WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
