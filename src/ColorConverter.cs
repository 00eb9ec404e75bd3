/*
 * Converts UnityEngine.Color to and from a JSON object with numeric r, g, b and a properties for
 * Newtonsoft.Json. WriteJson writes all four channels as doubles, ReadJson reads the object's
 * properties back into a Color, and CanConvert limits the converter to Color.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class ColorConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // The unboxing cast expects a Color, which CanConvert restricts the converter to.
        Color color = (Color) value;
        writer.WriteStartObject();
        writer.WritePropertyName("r");
        writer.WriteValue((double) color.r);
        writer.WritePropertyName("g");
        writer.WriteValue((double) color.g);
        writer.WritePropertyName("b");
        writer.WriteValue((double) color.b);
        writer.WritePropertyName("a");
        writer.WriteValue((double) color.a);
        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        // Channels absent from the JSON stay 0, alpha included, so {"r":1} reads back as fully
        // transparent red.
        Color color = new Color();
        while (reader.Read())
        {
            // The first token that is not a property name, normally the end of the object, stops
            // the loop; the default branch skips each unknown property whole.
            if (reader.TokenType != JsonToken.PropertyName)
            {
                break;
            }

            string property = (string) reader.Value;
            switch (property)
            {
                case "r":
                    color.r = (float) reader.ReadAsDouble();
                    break;
                case "g":
                    color.g = (float) reader.ReadAsDouble();
                    break;
                case "b":
                    color.b = (float) reader.ReadAsDouble();
                    break;
                case "a":
                    color.a = (float) reader.ReadAsDouble();
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        return color;
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Color);
    }
}
