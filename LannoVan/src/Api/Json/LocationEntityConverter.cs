/*
 * Picks the concrete entity for each element typed as LocationBase from its "Type" field. It hands
 * the JSON to that type's own converter through the same serializer, then fills the fields every
 * location shares.
 */
using System;
using LannoVan.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LannoVan.Api.Json
{
  public class LocationEntityConverter: JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      throw new NotImplementedException();
    }

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer
    )
    {
      var jObject = JObject.Load(reader);
      // A missing or null Type counts as an ATM when picking the class, but AtmConverter still
      // copies the null into Type.
      var type = jObject.Value<string>("Type") ?? "ATM";
      LocationBase target;

      switch (type)
      {
        case "ATM_CT":
        case "ATM":
          // ToObject<Atm> does not come back here, because CanConvert below matches LocationBase
          // exactly, not its subclasses.
          target = jObject.ToObject<Atm>(serializer);
          break;
        case "Post Office":
          target = jObject.ToObject<PostOffice>(serializer);
          break;

        default:
          // Any other value stops the whole response from deserializing.
          throw new InvalidOperationException("Could not find type for " + type);
      }

      target.Id = jObject.Value<string>("Id");
      target.Latitude = jObject.Value<double>("Latitude");
      target.Longitude = jObject.Value<double>("Longitude");

      return target;
    }

    public override bool CanConvert(Type objectType)
    {
      return typeof(LocationBase) == objectType;
    }

    public override bool CanRead => true;
    public override bool CanWrite => false;
  }
}
