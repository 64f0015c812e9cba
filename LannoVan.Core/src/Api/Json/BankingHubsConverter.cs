using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    /// <summary>
    /// BankingHubsConverter type
    /// </summary>
    /// <remarks>Creates a new instance of the <see cref="BankingHubsConverter"/> class.</remarks>
    public class BankingHubsConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns><c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.</returns>
        public override bool CanConvert(Type objectType)
        {
            return typeof(BankingHubs) == objectType;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="JsonConverter" /> can read JSON.
        /// </summary>
        /// <value><c>true</c> if this <see cref="JsonConverter" /> can read JSON; otherwise, <c>false</c>.</value>
        public override bool CanRead => true;

        /// <summary>
        /// Gets a value indicating whether this <see cref="JsonConverter" /> can write JSON.
        /// </summary>
        /// <value><c>true</c> if this <see cref="JsonConverter" /> can write JSON; otherwise, <c>false</c>.</value>
        public override bool CanWrite => false;

        /// <summary>
        /// Writing is not supported by this converter.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader" /> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>The object value.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Field names are mapped explicitly, so a renamed property here does not change which
            // JSON key is read.
            var jObject = JObject.Load(reader);

            return new BankingHubs
            {
                Address1 = jObject.Value<string>("Address1"),
                Address2 = jObject.Value<string>("Address2"),
                Address3 = jObject.Value<string>("Address3"),
                Address4 = jObject.Value<string>("Address4"),
                Address5 = jObject.Value<string>("Address5"),
                PostCode = jObject.Value<string>("PostCode"),
                LocationName = jObject.Value<string>("LocationName"),
                OpeningHours = jObject["OpeningHours"].ToObject<System.Collections.Generic.List<BankingHubsOpeningHours>>(serializer),
                UrlName = jObject.Value<string>("UrlName"),
                Type = jObject.Value<string>("Type"),
                StepFree = jObject.Value<bool>("StepFree"),
                HearingLoop = jObject.Value<bool>("Hearing"),
                VisualImpairment = jObject.Value<bool>("VisualImpairment"),
                WheelChair = jObject.Value<bool>("WheelChair")
            };
        }
    }
}
