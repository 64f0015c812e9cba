/*
 * Reads one post office JSON object into a PostOffice by copying its address lines, post code,
 * name and type by key. Id and the coordinates are left for LocationEntityConverter to set, and
 * writing is not supported.
 */
using System;
using System.Collections.Generic;
using LannoVan.Api.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LannoVan.Api.Json
{
  public class PostOfficeConverter: JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      throw new System.NotImplementedException();
    }

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer
    )
    {
      var jObject = JObject.Load(reader);

      // Missing string keys give null. The serializer is passed on so that each OpeningHours entry
      // goes through PostOfficeOpeningHoursConverter.
      var target = new PostOffice
      {
        Address1 = jObject.Value<string>("Address1"),
        Address2 = jObject.Value<string>("Address2"),
        Address3 = jObject.Value<string>("Address3"),
        Address4 = jObject.Value<string>("Address4"),
        Address5 = jObject.Value<string>("Address5"),
        PostCode = jObject.Value<string>("PostCode"),
        LocationName = jObject.Value<string>("LocationName"),
        OpeningHours = jObject["OpeningHours"].ToObject<List<PostOfficeOpeningHours>>(serializer),
        Type = jObject.Value<string>("Type")
      };

      return target;
    }

    public override bool CanConvert(Type objectType)
    {
      return typeof(PostOffice) == objectType;
    }

    public override bool CanRead => true;
    public override bool CanWrite => false;
  }
}
