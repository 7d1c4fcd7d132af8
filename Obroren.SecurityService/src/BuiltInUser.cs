/*
 * Holds the built-in user names: the configurable admin account plus fixed guest, all, owner and
 * authenticated names, gathered into List.
 */
using Obroren.Base;
using Obroren.Types;

namespace Obroren.SecurityService
{
    public class BuiltInUser : IBuiltInUser
    {
        public BuiltInUser(string administratorUserName)
        {
            // A null name falls back to "administrator", so AdminAccountURI becomes
            // "/users/administrator".
            AdminAccountName = administratorUserName ?? "administrator";
            AdminAccountURI = "/users/" + AdminAccountName;
            // Auto-property initializers run before the constructor body, so Guest, All, Owner and
            // Auhenticated already hold their values when this five-entry array is built.
            List = new[] { Guest, All, Owner, Auhenticated, AdminAccountName };
        }

        public string AdminAccountName { get; }

        public PrincipalName AdminAccountURI { get; }

        public string Guest { get; } = Obroren.Base.Constants.PrincipalNames.Guest;

        public string All { get; } = "all";

        public string Owner { get; } = "owner";

        public string Auhenticated { get; } = "authenticated";

        public string[] List { get; }
    }
}
