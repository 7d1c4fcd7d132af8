/*
 * Holds the name of the built-in administrators role, its "/roles/" principal path and a one-item
 * list of built-in role names.
 */
using Obroren.Base;
using Obroren.Types;

namespace Obroren.SecurityService
{
    public class BuiltInRole : IBuiltInRole
    {
        public BuiltInRole(string administratorsRoleName)
        {
            // A null name falls back to "administrators", which gives AdminRoleURI
            // "/roles/administrators".
            AdminRoleName = administratorsRoleName ?? "administrators";
            AdminRoleURI = "/roles/" + AdminRoleName;
            List = new[] { AdminRoleName };
        }

        public PrincipalName AdminRoleURI { get; }
        public string AdminRoleName { get; }

        public string[] List { get; }
    }
}
