/*
 * Picks the concrete location class from the JSON Type field, lets the serializer build that
 * class, then fills in the shared Id and coordinates. An unknown type stops deserialization with
 * an exception.
 */
using LannoVan.Core.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Core.Api.Json
{
    public class LocationEntityConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // A missing or null Type is read as a plain ATM.
            var type = jsonObject.Value<string>("Type") ?? "ATM";

            LocationBase location;

            // These strings must match LocationIdentityTypeConstants; both ATM codes produce an
            // Atm.
            switch (type)
            {
                case "ATM_CT":
                case "ATM":
                    // This does not recurse back into this converter, since CanConvert only
                    // accepts exactly LocationBase and not its subclasses.
                    location = jsonObject.ToObject<Atm>(serializer);
                    break;
                case "Post Office":
                    location = jsonObject.ToObject<PostOffice>(serializer);
                    break;
                case "Banking Hub":
                    location = jsonObject.ToObject<BankingHubs>(serializer);
                    break;
                case "Jalmelio Cashback Point":
                    location = jsonObject.ToObject<JalmelioCashbackPoint>(serializer);
                    break;
                default:
                    throw new InvalidOperationException($"Could not find type for {type}");
            }

            // Set here after the subclass is built, because the PostOffice and cashback-point
            // converters do not read Id or coordinates.
            location.Id = jsonObject.Value<string>("Id");
            location.Latitude = jsonObject.Value<double>("Latitude");
            location.Longitude = jsonObject.Value<double>("Longitude");

            return location;
        }

        public override bool CanConvert(Type objectType)
            => typeof(LocationBase) == objectType;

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
