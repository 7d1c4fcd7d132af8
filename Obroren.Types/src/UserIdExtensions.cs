/*
 * Turns a UserId into a '/users/{id}' PrincipalName; an empty id throws
 * ArgumentOutOfRangeException.
 */
namespace Obroren.Types {
	public static class UserIdExtensions {

		public static PrincipalName GetPrincipalName(this UserId userId) {
			return PrincipalName.CreateUserPrincipal(userId.ToString());
		}

	}
}
