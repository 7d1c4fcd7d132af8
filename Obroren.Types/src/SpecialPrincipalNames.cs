namespace Obroren.Types {
	/// <summary>
	/// These are ordinary user principals. A real user with id 'all', 'owner', 'guest' or
	/// 'authenticated' maps to the same value.
	/// </summary>
	public static class SpecialPrincipalNames {

		/// <summary>
		/// Represents all users in the system
		/// </summary>
		public static PrincipalName AllUsers = PrincipalName.CreateUserPrincipal("all");

		/// <summary>
		/// Represents the owner of a given document/collection. If this principal
		/// is given ACL on documents/collections then owner of the document can
		/// delete/upload into them. IT is always the one who creates it that is the
		/// owber. Reassigning a document/collection to another user, changes this.
		/// </summary>
		public static PrincipalName Owner = PrincipalName.CreateUserPrincipal("owner");

		/// <summary>
		/// A guest user in the system
		/// </summary>
		public static PrincipalName Guest = PrincipalName.CreateUserPrincipal("guest");

		/// <summary>
		/// An authenticated user in the system
		/// </summary>
		public static PrincipalName Authenticated = PrincipalName.CreateUserPrincipal("authenticated");
	}
}
