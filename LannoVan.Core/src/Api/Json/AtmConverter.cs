using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    /// <summary>
    /// AtmConverter type
    /// </summary>
    /// <remarks>Creates a new instance of the <see cref="AtmConverter"/> class.</remarks>
    public class AtmConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns><c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.</returns>
        public override bool CanConvert(Type objectType)
        {
            return (typeof(Atm) == objectType);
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
            // The whole object is buffered first so fields can be read by name in any order and
            // checked for presence.
            JObject jObject = JObject.Load(reader);

            var data = new Atm
            {
                Title = jObject.Value<string>("Title"),
                Premises = jObject.Value<string>("Premises"),
                Street = jObject.Value<string>("Street"),
                Address = jObject.Value<string>("Address"),
                County = jObject.Value<string>("County"),
                PostCode = jObject.Value<string>("PostCode"),
                Town = jObject.Value<string>("Town"),
                Country = jObject.Value<string>("Country"),
                RawDistance = jObject.Value<double>("RawDistance"),
                Distance = jObject.Value<double>("Distance"),
                WithdrawalCharge = jObject.ContainsKey("Charge")
                    ? jObject.Value<int>("Charge")
                    : jObject.Value<int>("WithdrawalCharge"),
                DepositCharge = jObject.Value<int>("DepositCharge"),
                Audio = jObject.Value<bool>("Audio"),
                FiverNotes = jObject.Value<bool>("FiverNotes"),
                DepositCapability =
                    AtmDepositCapabilityExtensions.FromApiRepresentation(jObject.Value<char>("DepositCapability")),
                DepositDenomination =
                    AtmDepositDenominationExtensions.FromApiRepresentation(jObject.Value<char>("DepositDenomination")),
                DepositForeignCurrencies = ConvertYNCharToBool(
                    jObject.Value<char>("DepositForeignCurrencies"), @default: false),
                Currency1 = jObject.Value<string>("Currency1"),
                Currency2 = jObject.Value<string>("Currency2"),
                Currency3 = jObject.Value<string>("Currency3"),
                Currency4 = jObject.Value<string>("Currency4"),
                Currency5 = jObject.Value<string>("Currency5"),
                Location = jObject.Value<string>("Location"),
                PinManagement = jObject.ContainsKey("PINManagement")
                    ? jObject.Value<bool>("PINManagement")
                    : jObject.Value<bool>("PinManagement"),
                Wheelchair = jObject.Value<bool>("Wheelchair"),
                Type = jObject.Value<string>("Type")
            };

            return data;
        }

        /// <summary>
        /// With the default false, only 'Y' is true; with the default true, everything except 'N'
        /// is true.
        /// </summary>
        static bool ConvertYNCharToBool(char value, bool @default = false) => value == 'Y' || (value != 'N' && @default);
    }
}
