/*
 * Settings of the Basic scheme: the realm sent in challenges, whether plain http gets a challenge,
 * and typed events that hide the base Events.
 */
using Microsoft.AspNetCore.Authentication;

namespace Obroren.Authentication.Basic
{
    public class BasicAuthenticationOptions : AuthenticationSchemeOptions
    {
        public string Realm { get; set; } = string.Empty;
        public bool AllowInsecureProtocol { get; set; }
        public new BasicAuthenticationEvents Events { get; set; } = new BasicAuthenticationEvents();
    }
}
