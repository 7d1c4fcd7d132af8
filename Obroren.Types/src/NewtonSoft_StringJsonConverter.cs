/*
 * A Newtonsoft.Json converter that writes T, or any subtype, as its string form.
 */
using Newtonsoft.Json;
using System;

namespace Obroren.Types {
	internal class NewtonSoft_StringJsonConverter<T> : JsonConverter {
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			writer.WriteValue(value != null ? value.ToString() : "");
		}

		public override bool CanConvert(Type objectType) {
			return typeof(T).IsAssignableFrom(objectType);
		}

		/// <summary>
		/// Because CanRead is false, Newtonsoft never calls ReadJson and reads these values with
		/// its default handling.
		/// </summary>
		public override bool CanRead {
			get { return false; }
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			if(existingValue != null) {
				return ((string)existingValue);
			}

			return string.Empty;
		}
	}
}
