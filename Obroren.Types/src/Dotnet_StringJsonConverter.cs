/*
 * A generic System.Text.Json converter for types that round-trip through their string form.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obroren.Types  {
  public class Dotnet_StringJsonConverter<T> : JsonConverter<T> {
		public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            string? rv = reader.GetString();
			// Reflection calls T's public constructor that takes one string. A JSON null is passed
			// as empty, which UserId and RoleId accept but PropertyName rejects.
			return (T)Activator.CreateInstance(typeof(T), rv ?? string.Empty)!;
		}

		public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) {
			writer.WriteStringValue(value != null ? value.ToString(): "");
		}
	}
}
