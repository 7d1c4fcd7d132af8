using System;
using System.Linq;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Obroren.Types {
	/// <summary>
	/// Principal name is a wrapper of just normal string (which contains the user/role path).
	/// It basically defines the principal of the user who requested a document.
	/// Keep in mind that documents like CollectionAcl needs a principal Ids to grant, deny a user
	/// the right to view / upload / delete a document.
	/// </summary>
	[Serializable]
	[System.Text.Json.Serialization.JsonConverter(typeof(Dotnet_PrincipalNameJsonConverter))]
	[Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<PrincipalName>))]
	public struct PrincipalName : IEquatable<string>, ISerializable {
		/// <summary>
		/// Stores the value as string
		/// </summary>
		readonly private string _value;

		/// <summary>
		/// Converts PrincipalName object to string via ToString()
		/// </summary>
		/// <returns>PrincipalName as string </returns>
		public override string ToString() {
			// A default struct holds null. It reads as empty here.
			if(string.IsNullOrEmpty(_value)) {
				return string.Empty;
			}
			return _value;
		}

        public PrincipalName(SerializationInfo info, StreamingContext text) {
            // Deserialization skips the validating constructor, so this value is neither checked
            // nor lowercased.
            _value = info.GetString("value") ?? string.Empty;
        }

        /// <summary>
        /// Matched after lowercasing, so '/Users/jane' passes and is stored as '/users/jane'.
        /// </summary>
        private static readonly string[] validPrincipalTypes = new[] { "users", "roles" };
        
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="value">The value, in the form of /principaltype/name , eg. /roles/accountants </param>
        public PrincipalName(string value) {
			if(value == null) {
				throw new ArgumentNullException("value", "Principal Name null or empty.");
			}

			if(string.IsNullOrWhiteSpace(value)) {
				throw new ArgumentOutOfRangeException("value", "Principal Name cannot empty.");
			}

			// Forward slash is allowed because it separates the type from the name.
			char[] invalidChars = new char[] { '\\', '?', '|', '>', '<', '"', '*', ':' };

			if(value.Any(c=>invalidChars.Contains(c))) {
				throw new ArgumentOutOfRangeException("value", "Principal Name cannot have the following characters " + new string(invalidChars));
			}

			// '/roles/accountants' splits into '', 'roles' and 'accountants'. A trailing slash or
			// a slash inside the name gives more parts and fails.
			var parts = value.Split('/');

			if(parts.Length != 3) {
				throw new ArgumentOutOfRangeException("value", "Principal Name must be in the form of /(principal type)/(name), sample: /roles/accountants , /users/jane");
			}

			if(parts[0] != string.Empty) {
				throw new ArgumentOutOfRangeException("value", "Principal name must starts with '/' character");
			}

			if(!IsValidPrincipalType(parts[1])) {
				throw new ArgumentOutOfRangeException("value", "Principal name must starts with either '/roles/' or '/users/'");
			}

			var name = parts[2];

			// Names of 1 to 128 characters are accepted.
			if (name.Length == 0 || name.Length > 128) {
				throw new ArgumentOutOfRangeException("value", "Principal name parts cannot be empty like '/roles/accountants' or '/users/jane'");
			}

			// Stored lowercase, e.g. '/Roles/Accountants' becomes '/roles/accountants'.
			_value = value.ToLowerInvariant();
		}

		private static bool IsValidPrincipalType(string principalType) {
			return validPrincipalTypes.Contains(principalType.ToLowerInvariant());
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

			// Case-insensitive compare against the raw string. The string is not validated first.
			return other.Equals(this._value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Compares equality of this path to another one
		/// </summary>
		/// <param name="other">The other path.This should be a Path object</param>
		/// <returns>True if equal, else false.</returns>
		public override bool Equals(object obj) {
			// Only another PrincipalName can match. A plain string gives false here, unlike
			// Equals(string).
			return ((obj is PrincipalName) && this == (PrincipalName)obj);
		}

		/// <summary>
		/// Get a hashcode for this object
		/// </summary>
		/// <returns>Hashcode as int</returns>
		public override int GetHashCode() {
			// Hashed case-insensitively through ToString, matching ==, so a default instance hashes as empty.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
		}

		/// <summary>
		/// Opreator == overload. Compares two path
		/// </summary>
		/// <param name="x">left path</param>
		/// <param name="y">right path </param>
		/// <returns>True if equal else false.</returns>
		public static bool operator ==(PrincipalName x, PrincipalName y) {
			// Goes through ToString, so a default instance equals one holding an empty value.
			return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// != operator overload
		/// </summary>
		/// <param name="x">Left</param>
		/// <param name="y">Right</param>
		/// <returns>Not the Operator</returns>
		public static bool operator !=(PrincipalName x, PrincipalName y) {
			return !(x == y);
		}


		/// <summary>
		/// Conversion operator for converting string to compatible PrincipalName type
		/// </summary>
		/// <param name="value">The value to convert</param>
		/// <returns>The resulting PrincipalName object</returns>
		public static implicit operator PrincipalName(string value) { 
			// The conversion validates, so assigning an invalid string throws.
			return new PrincipalName(value); 
		}

		/// <summary>
		/// Convertion operator to convert PrincipalName to string
		/// </summary>
		/// <param name="principalName">The principalName to convert</param>
		/// <returns>Result as string</returns>
		public static implicit operator string(PrincipalName principalName) { 
			return principalName.ToString(); 
		}

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            // Writes the same 'value' key that the deserializing constructor reads.
            info.AddValue("value", ToString());
        }

        /// <summary>
        /// Creates a principalname of role type with the name given
        /// </summary>
        /// <param name="roleName">the rolename to embed in the PrincipalName sample: accountants</param>
        /// <returns>PrincipalName of type /roles/accountants</returns>
        public static PrincipalName CreateRolePrincipal(string roleName) {
            // The name is embedded as given and lowercased by the constructor. A name with '/' or
            // ':' still fails there.
            if (string.IsNullOrWhiteSpace(roleName)) {
                throw new ArgumentOutOfRangeException(nameof(roleName), "rolename cannot empty. must like 'accountants' or 'administrators'");
            }
            return new PrincipalName($"/roles/{roleName}");
        }

        /// <summary>
        /// Creates a principalname of user type with the name given
        /// </summary>
        /// <param name="userName">the username to embed in the PrincipalName sample: jane</param>
        /// <returns>PrincipalName of type /users/jane</returns>
        public static PrincipalName CreateUserPrincipal(string userName) {
            if (string.IsNullOrWhiteSpace(userName)) {
                throw new ArgumentOutOfRangeException(nameof(userName), "username cannot empty. must like 'jane','joe@company.example' or 'administrator'");
            }
            return new PrincipalName($"/users/{userName}");
        }

    }
}
