/*
 * Reads one opening-hours entry into PostOfficeOpeningHours; writing is not supported.
 */
using System;
using LannoVan.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LannoVan.Api.Json
{
  public class PostOfficeOpeningHoursConverter: JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      throw new System.NotImplementedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      var jObject = JObject.Load(reader);

      // AmFrom and PmTo are read as non-nullable TimeSpan and must be present, while AmTo and
      // PmFrom accept a JSON null. DayIndex converts to DayOfWeek from a number or a name, where 0
      // is Sunday.
      return new PostOfficeOpeningHours
      {
        DayIndex = jObject["DayIndex"].ToObject<DayOfWeek>(),
        AmFrom = jObject["AmFrom"].ToObject<TimeSpan>(),
        AmTo = jObject["AmTo"].ToObject<TimeSpan?>(),
        PmFrom = jObject["PmFrom"].ToObject<TimeSpan?>(),
        PmTo = jObject["PmTo"].ToObject<TimeSpan>()
      };
    }

    public override bool CanConvert(Type objectType)
    {
      return typeof(PostOfficeOpeningHours) == objectType;
    }

    public override bool CanRead => true;
    public override bool CanWrite => false;
  }
}
