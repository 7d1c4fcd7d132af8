using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obroren.Types  {
  public class Dotnet_StringJsonConverter : JsonConverter<string> {
		public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            string? rv = reader.GetString();
			// JSON null reads as an empty string, so this never returns null.
			if(rv != null) {
				return rv;
			}
			return string.Empty;
		}

		public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) {
			writer.WriteStringValue(value != null ? value.ToString(): "");
		}
	}
}
