/*
 * Reads and writes ResourcePath as a JSON string and picks the concrete subclass when reading.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obroren.Types  {
  public class Dotnet_ResourcePathJsonConverter : JsonConverter<ResourcePath> {
        public override ResourcePath Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            // Create returns a ContainerPath when the regulated value ends with '/', and an
            // EntryPath otherwise. A null token becomes empty, which regulates to '/' and so
            // yields a ContainerPath.
            return ResourcePath.Create(reader.GetString()??string.Empty);
        }

        public override void Write(Utf8JsonWriter writer, ResourcePath value, JsonSerializerOptions options) {
            writer.WriteStringValue(value.ToString());
        }
    }
}
