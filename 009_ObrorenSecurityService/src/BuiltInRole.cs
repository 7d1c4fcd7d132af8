using Obroren.Base.Interfaces;

namespace Obroren.SecurityService
{
    public class BuiltInRole : IBuiltInRole
    {
        public BuiltInRole(string administratorsRoleName)
        {
            // Only null falls back to "administrators"; the URI then becomes
            // "/roles/administrators".
            Administrators = administratorsRoleName ?? "administrators";
            AdministratorsURI = "/roles/" + Administrators;
            // List holds just the administrators role.
            List = new[] { Administrators };
        }

        public string AdministratorsURI { get; }
        public string Administrators { get; }

        public string[] List { get; }
    }
}
