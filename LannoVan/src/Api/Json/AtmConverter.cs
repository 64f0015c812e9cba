/*
 * Reads one ATM JSON object into an Atm by loading it into a JObject and copying each field by
 * key; writing is not supported. It is reached when LocationEntityConverter calls ToObject<Atm>
 * with the same serializer, and it leaves Id and the coordinates for that caller to set.
 */
using LannoVan.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LannoVan.Api.Json
{
  public class AtmConverter: JsonConverter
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
      // Loading the whole object first lets the fields be read by key in any order.
      var jObject = JObject.Load(reader);

      // A missing key yields the type's default: null for strings, 0 for numbers, false for
      // booleans and '\0' for characters. The mapping helpers then turn '\0' into Unknown or
      // false.
      var target = new Atm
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
        Charge = jObject.Value<int>("Charge"),
        Audio = jObject.Value<bool>("Audio"),
        FiverNotes = jObject.Value<bool>("FiverNotes"),
        DepositCapability = AtmDepositCapabilityExtensions.FromApiRepresentation(jObject.Value<char>("DepositCapability")),
        DepositDenomination = AtmDepositDenominationExtensions.FromApiRepresentation(jObject.Value<char>("DepositDenomination")),
        DepositForeignCurrencies = ConvertYNCharToBool(jObject.Value<char>("DepositForeignCurrencies")),
        Currency1 = jObject.Value<string>("Currency1"),
        Currency2 = jObject.Value<string>("Currency2"),
        Currency3 = jObject.Value<string>("Currency3"),
        Currency4 = jObject.Value<string>("Currency4"),
        Currency5 = jObject.Value<string>("Currency5"),
        Location = jObject.Value<string>("Location"),
        PinManagement = jObject.Value<bool>("PINManagement"),
        Wheelchair = jObject.Value<bool>("Wheelchair"),
        Type = jObject.Value<string>("Type")
      };

      return target;
    }

    private static bool ConvertYNCharToBool(char value, bool @default = false)
    {
      if (value == 'Y')
      {
        return true;
      }
      if (value == 'N')
      {
        return false;
      }
      return @default;
    }

    public override bool CanConvert(Type objectType)
    {
      return typeof(Atm) == objectType;
    }

    public override bool CanRead => true;
    public override bool CanWrite => false;
  }
}
