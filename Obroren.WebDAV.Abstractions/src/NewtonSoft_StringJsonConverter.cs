/*
 * Newtonsoft.Json converter that writes any value assignable to T as its ToString() text, with
 * null written as an empty string. CanRead is false, so Newtonsoft does not call ReadJson when
 * deserializing.
 */
using System;
using Newtonsoft.Json;

namespace Obroren.WebDAV.Abstractions;

internal class NewtonSoft_StringJsonConverter<T> : JsonConverter
{
    public override void WriteJson(
        JsonWriter writer,
        object? value,
        JsonSerializer serializer) =>
        writer.WriteValue((value!=null) ? value.ToString() : "");

    /// <summary>
    /// Matches T and any subtype, so on DavResourcePath it covers both path kinds.
    /// </summary>
    public override bool CanConvert(Type objectType) =>
        // default checks for the type you provide in "default constructor"
        typeof(T).IsAssignableFrom(objectType);

    public override bool CanRead => false;

    public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object? existingValue,
        JsonSerializer serializer)
    {
        if (existingValue != null)
        {
            return (string)existingValue;
        }

        return string.Empty;
    }
}
