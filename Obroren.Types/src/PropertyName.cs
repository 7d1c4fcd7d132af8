using System;
using System.Linq;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Obroren.Types {
	/// <summary>
	/// Property name is used as Collection/Document property.Also the same type is used as principal name.
	/// The format is principaltype/principalname, eg. /roles/accountants,/users/jane or account-code
	/// </summary>
	[Serializable]
	[System.Text.Json.Serialization.JsonConverter(typeof(Dotnet_StringJsonConverter<PropertyName>))]
	[Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<PropertyName>))]
	public class PropertyName {
		/// <summary>
		/// Stores the actual value
		/// </summary>
		readonly private string _value;

		/// <summary>
		/// Converts to string via ToString()
		/// </summary>
		/// <returns>String value of the Path.</returns>
		public override string ToString() {
			return _value ?? string.Empty;
		}

        public PropertyName(SerializationInfo info, System.Runtime.Serialization.StreamingContext text) {
            // Deserialization skips the character checks below.
            _value = info.GetString("value") ?? string.Empty;
        }

        /// <summary>
        /// Ctor: to create new Name - Some characters are invalid
        /// </summary>
        /// <param name="value">The Path value </param>
        public PropertyName(string value) {

			// Null and empty both throw ArgumentNullException.
			if(string.IsNullOrEmpty(value)) {
				throw new ArgumentNullException("value");
			}

			// The prefix test is case-sensitive. 'Meta.x' takes the plain rules and fails on its
			// capital and its dot.
			if (value.StartsWith("meta.")) {
				var validChars = "abcdefghijklmnopqrstuvwxyz0123456789_".ToCharArray();
				if (value.Substring(6).Any(c=>!validChars.Contains(c))) {
					throw new ArgumentOutOfRangeException("value", "Meta name can only have the following characters." + new string(validChars));
				}
			} else { 
				// Plain names allow only lowercase letters, digits and underscore. 'account_code'
				// passes, while 'account-code' and 'Account' fail.
				var validChars = "abcdefghijklmnopqrstuvwxyz0123456789_".ToCharArray();
				if(value.Any(c=>!validChars.Contains(c))) {
					throw new ArgumentOutOfRangeException("value", "Property name can only have the following characters " + new string(validChars));
				}
			}

			// Stored as given. The checks above already exclude capitals from plain names.
			_value = value;
		}

		/// <summary>
		/// Compares to the given path
		/// </summary>
		/// <param name="other">The Path to compare with.</param>
		/// <returns>True if same case insensitive else false</returns>
		public bool Equals(string other) {
			if(other == null) {
				return false;
			}
			return other.Equals(this._value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Compares equality of this path to another one
		/// </summary>
		/// <param name="other">The other path.This should be a Path object</param>
		/// <returns>True if equal, else false.</returns>
		public override bool Equals(object obj) {
			var other = obj as PropertyName;
			if((object)other == null) {
				return false;
			}
			// Only another PropertyName can match. A plain string gives false here.
			return this == other;
		}

		/// <summary>
		/// Checks to see if this property name is meta or not. The meta property starts
		/// with 'meta.' so that properties can be passed to blobmanager without problems.
		/// </summary>
		public bool IsMeta {
			get {
				// Case-sensitive, like the constructor's prefix test.
				return _value.StartsWith("meta.");
			}
		}
		/// <summary>
		/// Get a hashcode for this object
		/// </summary>
		/// <returns>Hashcode as int</returns>
		public override int GetHashCode() {
			return _value.GetHashCode();
		}

		/// <summary>
		/// Opreator == overload. Compares two path
		/// </summary>
		/// <param name="x">left path</param>
		/// <param name="y">right path </param>
		/// <returns>True if equal else false.</returns>
		public static bool operator ==(PropertyName x, PropertyName y) {
			// Two nulls are equal; a single null operand is not equal to anything.
			if(ReferenceEquals(x, y)) {
				return true;
			}
			if((object)x == null || (object)y == null) {
				return false;
			}
			return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// != operator overload
		/// </summary>
		/// <param name="x">Left</param>
		/// <param name="y">Right</param>
		/// <returns>Not the Operator</returns>
		public static bool operator !=(PropertyName x, PropertyName y) {
			return !(x == y);
		}

		/// <summary>
		/// Convert operator from PropertyName to string
		/// </summary>
		/// <param name="propertyName">Value to convert</param>
		/// <returns>Converted as string</returns>
		public static implicit operator string(PropertyName propertyName) { 
			// A null PropertyName throws here rather than giving null.
			return propertyName.ToString(); 
		}
	}
}
