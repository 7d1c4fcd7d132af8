using Obroren.Base;
using Obroren.Base.Interfaces;

namespace Obroren.SecurityService
{
    public class BuiltInUser : IBuiltInUser
    {
        public BuiltInUser(string administratorUserName)
        {
            // Only null falls back to "administrator", giving AdministratorURI
            // "/users/administrator".
            Administrator = administratorUserName ?? "administrator";
            AdministratorURI = "/users/" + Administrator;
            // Property initializers run before this body, so Guest, All, Owner and Auhenticated
            // are already set here.
            List = new[] { Guest, All, Owner, Auhenticated, Administrator };
        }

        public string Administrator { get; }

        public string AdministratorURI { get; }

        public string Guest { get; } = Obroren.Base.Constants.PrimaryAccountName.Guest;

        public string All { get; } = "all";

        public string Owner { get; } = "owner";

        public string Auhenticated { get; } = "authenticated";

        public string[] List { get; }
    }
}
