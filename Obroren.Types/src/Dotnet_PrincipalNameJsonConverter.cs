/*
 * Reads and writes PrincipalName as a plain JSON string for System.Text.Json.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obroren.Types  {
  public class Dotnet_PrincipalNameJsonConverter : JsonConverter<PrincipalName> {
        public override PrincipalName Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            // A JSON null becomes an empty string, which the PrincipalName constructor rejects
            // with ArgumentOutOfRangeException.
            return new PrincipalName(reader.GetString()??string.Empty);
        }

        public override void Write(Utf8JsonWriter writer, PrincipalName value, JsonSerializerOptions options) {
            writer.WriteStringValue(value.ToString());
        }
    }
}
