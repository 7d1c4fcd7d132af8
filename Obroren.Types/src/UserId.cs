using System;
using System.Linq;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Obroren.Types {

	/// <summary>
	/// Represents a username. Just a structure to carry twosfold information and
	/// reduce the number of params in various methods.
	/// </summary>
	[Serializable]
	[System.Text.Json.Serialization.JsonConverter(typeof(Dotnet_StringJsonConverter<UserId>))]
	[Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<UserId>))]
    public struct UserId : IEquatable<string>, ISerializable {
		private readonly string _value;

        /// <summary>
        /// </summary>
        /// <returns>User Id as a string</returns>
        public override string ToString() {
			// A default struct holds null. It reads as empty here.
			if(!string.IsNullOrEmpty(_value)) {
				return _value;
			}
			return string.Empty;
		}

        public UserId(SerializationInfo info, StreamingContext text) {
            // Deserialization skips the character check.
            _value = info.GetString("value") ?? string.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">embed the value into this structure.</param>
        public UserId(string value) {
			// '/' is rejected, so the id fits as the single name segment of '/users/{id}'.
			var invalidChars =  new[] { '/', '\\', '?', '|', '>', '<', '"', '*', ':' };

			// Null is accepted and stored as empty, so an empty UserId is valid.
			if (value == null) {
				value = string.Empty;
			}

            if (value.Any(c => invalidChars.Contains(c))) {
                throw new ArgumentOutOfRangeException("value", "User Id cannot have the following characters " + new string(invalidChars));
            }
            // Case is kept as given. All comparisons ignore it.
            _value = value;
		}

		public bool Equals(string? other) {
			if (other == null) {
				return false;
			}
			// Case-insensitive: 'Jane' equals 'jane'.
			return other.Equals(_value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Overide Equals. Test the equality of the object with another object
		/// </summary>
		/// <param name="obj">The other object to be compared with.</param>
		/// <returns>If instance of UserId, return the value of operator ==</returns>
		public override bool Equals(object? obj) {
			// Only another UserId can match. A plain string gives false here, unlike
			// Equals(string).
			return ((obj is UserId) && (this == (UserId)obj));
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode() {
			// Case is ignored, so ids that are == land in the same dictionary bucket.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
		}	
		
		/// <summary>
		/// Operator == overriden so that that two objects of type UserId can be compared.
		/// </summary>
		/// <param name="x">Left value</param>
		/// <param name="y">Right value</param>
		/// <returns>True of equal, else false</returns>
		public static bool operator == (UserId x, UserId y) {
			return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// != operator overriden so that that two objects of type UserId can be compared.
		/// </summary>
		/// <param name="x">Left value</param>
		/// <param name="y">Right value</param>
		/// <returns>True of not equal, else false</returns>
		public static bool operator != (UserId x, UserId y) {
			return !(x==y);
		}

        /// <summary>
        ///     Implicit conversion string to userid. This is for convenience. Conversion like <code>UserId user="jane"; </code>
		///     should be automatically performed using this method.
        /// </summary>
        /// <param name="value">The path string</param>
        /// <returns>The value as userid</returns>
        public static implicit operator UserId(string value) {
            // The conversion validates, so an invalid string throws at assignment.
            return new UserId(value);
        }

		/// <summary>
		/// implicit conversion operator from User id to string. This is mainly for convenience. Conversion operations like
		/// <code>string name = UserId.Joe;</code> would be auto converted using this method.
		/// </summary>
		/// <param name="userId">The Id of the user as UserId obj</param>
		/// <returns>The id as string.</returns>
		public static implicit operator string(UserId userId) {
			return userId.ToString();
		}

		/// <summary>
		/// This guest id is also what UserInfo assigns to a user with no name.
		/// </summary>
		public static UserId Guest() => (UserId)"guest";

		// ISerializable
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("value", ToString());
		}

 
	}
}
