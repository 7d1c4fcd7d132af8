using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Obroren.Types {
    /// <summary>
    ///     With roleid the User's role information will be stored. This is not normally used in obroren
    ///     but there are some implementation that mix X509Certificate based authentication with Roles. In that case
    ///     the roleid will be stored within X509Certificate via OU field.
    /// </summary>
    [Serializable]
    [System.Text.Json.Serialization.JsonConverter(typeof(Dotnet_StringJsonConverter<RoleId>))]
    [Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<RoleId>))]
    public struct RoleId : IEquatable<string>, ISerializable {
        private readonly string _value;

        /// <summary>
        /// </summary>
        /// <returns>Role Id as a string</returns>
        public override string ToString() {
            // A default struct holds null. It reads as empty here.
            if (!string.IsNullOrEmpty(_value)) {
                return _value;
            }
            return string.Empty;
        }

		public RoleId(SerializationInfo info, StreamingContext text) {
            // Deserialization skips the character check.
            _value = info.GetString("value") ?? string.Empty;
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="value">embed the value into this structure.</param>
		public RoleId(string value) {
			// Unlike PrincipalName, '/' is rejected too, so a role id is one segment.
			var invalidChars =  new[] { '/', '\\', '?', '|', '>', '<', '"', '*', ':' };
			// Null is accepted and stored as empty, so an empty RoleId is valid.
			if (value == null) {
                value = string.Empty;
            }
            if (value.Any(c=>invalidChars.Contains(c))) {
                throw new ArgumentOutOfRangeException("value", "Role Id cannot have the following characters " + new string(invalidChars));
            }
            // Case is kept as given. All comparisons ignore it.
            _value = value;
		}

		/// <summary>
		/// </summary>
		/// <param name="other"></param>
		/// <returns>Returns whether the object's Value equals the given the string</returns>
		public bool Equals(string other) {
			if (other == null) {
				return false;
			}
			// Case-insensitive: 'Accountants' equals 'accountants'.
			return other.Equals(_value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Overide Equals. Test the equality of the object with another object
		/// </summary>
		/// <param name="obj">The other object to be compared with.</param>
		/// <returns>If instance of RoleId, return the value of operator ==</returns>
		public override bool Equals(object obj) {
			// Only another RoleId can match. A plain string gives false here, unlike
			// Equals(string).
			return ((obj is RoleId) && (this == (RoleId)obj));
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode() {
			// A default instance holds null. ToString maps it to empty, and case is ignored as in ==.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
		}	


		/// <summary>
		/// Operator == overriden so that that two objects of type RoleId can be compared.
		/// </summary>
		/// <param name="x">Left value</param>
		/// <param name="y">Right value</param>
		/// <returns>True of equal, else false</returns>
		public static bool operator == (RoleId x, RoleId y) {
			// ToString maps null to empty, so a default RoleId equals new RoleId(null).
			return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// != operator overriden so that that two objects of type RoleId can be compared.
		/// </summary>
		/// <param name="x">Left value</param>
		/// <param name="y">Right value</param>
		/// <returns>True of not equal, else false</returns>
		public static bool operator != (RoleId x, RoleId y) {
			return !(x==y);
		}

        /// <summary>
        ///     Implicit conversion string to roleid. This is for convenience. Conversion like <code>RoleId role="accountants"; </code>
		///     should be automatically performed using this method.
        /// </summary>
        /// <param name="value">The role string</param>
        /// <returns>The value as roleid</returns>
        public static implicit operator RoleId(string value) {
            // The conversion validates, so an invalid string throws at assignment.
            return new RoleId(value);
        }

		/// <summary>
		/// implicit conversion operator from Role id to string. This is mainly for convenience.
		/// </summary>
		/// <param name="userId">The Id of the role as RoleId obj</param>
		/// <returns>The id as string.</returns>
		public static implicit operator string(RoleId userId) {
			return userId.ToString();
		}

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("value", ToString());
        }
    }
}
