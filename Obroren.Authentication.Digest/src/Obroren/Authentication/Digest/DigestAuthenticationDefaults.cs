using Microsoft.AspNetCore.Builder;

namespace Obroren.Authentication.Digest
{
    /// <summary>
    /// Default values for digest authentication.
    /// </summary>
    public static class DigestAuthenticationDefaults
    {
        /// <summary>
        /// Default value for the authentication scheme.
        /// </summary>
        public const string AuthenticationScheme = "Digest";
    }
}
