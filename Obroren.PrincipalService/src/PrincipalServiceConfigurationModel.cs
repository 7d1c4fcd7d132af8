/*
 * Defines the JSON shape returned by the configuration endpoint: string forms of the
 * authentication settings, list paths and capability flags. Strings start empty and Capabilities
 * starts as a new object, so none is null after construction.
 */
namespace Obroren.PrincipalService
{
    public class PrincipalServiceConfigurationModel
    {
        public string AuthenticationType { get; set; } = string.Empty;
        public string AuthenticationAuthority { get; set; } = string.Empty;
        public string UserListUri { get; set; } = string.Empty;
        public string RoleListUri { get; set; } = string.Empty;
        public PrincipalServiceCapabilities Capabilities { get; set; } = new();
    }

    public class PrincipalServiceCapabilities
    {
        /// <summary>
        /// The configuration controller sets this to the same value as RoleManagement.
        /// </summary>
        public bool RoleManagemt { get; set; }
        public bool RoleManagement { get; set; }
        public bool UserManagement { get; set; }
        public bool SetPassword { get; set; }
        public bool Logout { get; set; }
    }
}
