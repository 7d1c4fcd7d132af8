/*
 * System.Text.Json converters that treat a value as a single JSON string. The path converter reads
 * through DavResourcePath.Create, so the trailing slash picks entry or collection, and it writes
 * the normalized value.
 */
using Obroren.WebDAV.Base;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obroren.WebDAV.Abstractions;

public class Dotnet_ResourcePathJsonConverter : JsonConverter<DavResourcePath>
{
    public override DavResourcePath Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A JSON null reads as an empty string, which normalizes to "/" and yields the root
        // collection path.
        return DavResourcePath.Create(reader.GetString() ?? string.Empty);
    }

    public override void Write(
        Utf8JsonWriter writer,
        DavResourcePath value,
        JsonSerializerOptions options) =>
        writer.WriteStringValue(value.ToString());
}

public class Dotnet_StringJsonConverter : JsonConverter<string>
{
    public override string Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)  =>
        reader.GetString() ?? string.Empty;

    /// <summary>
    /// A null string is written as an empty JSON string, not as JSON null.
    /// </summary>
    public override void Write(
        Utf8JsonWriter writer,
        string value,
        JsonSerializerOptions options) =>
        writer.WriteStringValue((value != null) ? value.ToString() : "");
}
