/*
 * Lets Json.NET write a Vector3 as an object holding only its x, y and z fields, leaving out
 * computed properties. Because CanRead is false, deserialization does not use this converter, so
 * ReadJson is never called.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;

public class Vector3Converter : JsonConverter {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        var v = (Vector3)value;

        writer.WriteStartObject();

        writer.WritePropertyName("x");
        writer.WriteValue(v.x);
        writer.WritePropertyName("y");
        writer.WriteValue(v.y);
        writer.WritePropertyName("z");
        writer.WriteValue(v.z);

        writer.WriteEndObject();
    }

    public override bool CanConvert(Type objectType) {
        return objectType == typeof(Vector3);
    }

    public override bool CanRead {
        get { return false; }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
    }
}
