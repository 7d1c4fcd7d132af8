/*
 * Newtonsoft converter that writes any value assignable to T as its ToString() text, with null
 * written as an empty string. Because CanRead is false, Newtonsoft does not call ReadJson and
 * reads these values by its default handling.
 */
namespace Obroren.PrincipalService.Abstractions;

using Newtonsoft.Json;

public class StringJsonConverter<T> : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteValue(value != null ? value.ToString() : "");
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(T).IsAssignableFrom(objectType);
    }

    public override bool CanRead => false;

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        return existingValue != null ? (string)existingValue : string.Empty;
    }
}
