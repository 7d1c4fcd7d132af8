/*
 * Splits the '/type/name' string that the PrincipalName constructor guarantees; index 1 is the
 * type and index 2 is the name.
 */
using System;

namespace Obroren.Types {
	public static class PrincipalNameExtensions {

		public static string PrincipalType(this PrincipalName principalName) {
			return principalName.ToString().Split('/')[1];
		}

		public static string ValuePart(this PrincipalName principalName) {
			return principalName.ToString().Split('/')[2];
		}

		public static bool ValueEquals(this PrincipalName principalName, string name) {
			return principalName.ToString().Split('/')[2].Equals(name, StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsUserPrincipal(this PrincipalName principalName) {
			// An exact comparison works because the constructor lowercases the value. On a default
			// instance the split yields one element, so [1] throws IndexOutOfRangeException.
			return principalName.ToString().Split('/')[1] == "users";
		}

		public static bool IsRolePrincipal(this PrincipalName principalName) {
			return principalName.ToString().Split('/')[1] == "roles";
		}
	}
}
