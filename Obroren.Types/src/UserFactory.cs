/*
 * Builds an IUserInfo from a ClaimsPrincipal by taking the name, deriving roles, collecting the
 * remaining claims into a property map, and deciding whether the user counts as authenticated.
 * Roles come from one of two sources, chosen by whether the name contains a backslash. With a
 * backslash, group-SID claims are translated to account names, and only on Windows. Without one,
 * the standard role claims are used. The first email claim is stored under the key "email", and
 * every other non-role claim is stored under its claim type, with the first value winning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Principal;

namespace Obroren.Types
{
    internal static class UserFactory
    {
        public static IUserInfo CreateFromClaimsPrincipal(ClaimsPrincipal user)
        {
            var userAllClaims = user.Claims;
            // A missing identity or name becomes an empty string, which UserInfo later turns into
            // the guest id.
            var userName = user.Identity?.Name ?? string.Empty;
            var roles = new List<RoleId>();
            var properties = new Dictionary<string, string>();

            if (userName.Contains('\\'))
            {
                // Keeps only the part after the first backslash, e.g. "DOM\alice" gives "alice",
                // and "a\b\c" gives only "b".
                userName = userName.Split('\\')[1];
                if (user.Identity != null)
                {
                    var groupSids = ((ClaimsIdentity)user.Identity).Claims.Where(q => q.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid").Select(q => q.Value);

                    // On other platforms no roles are added here, so a domain-style user ends with
                    // an empty role list.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        foreach (var sid in groupSids)
                        {
                            string translatedSid;
                            try
                            {
                                translatedSid = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).ToString();
                            }
                            catch (IdentityNotMappedException)
                            {
                                // A SID that does not map to an account is skipped, and the
                                // remaining SIDs are still processed.
                                continue;
                            }
                            // Strips the domain prefix from the translated name, e.g. "DOM\Admins"
                            // becomes "Admins". Names without a backslash stay whole.
                            var splitTranslatedSidString = translatedSid.Split('\\');
                            if (splitTranslatedSidString.Length > 1)
                            {
                                translatedSid = splitTranslatedSidString[1];
                            }
                            var role = new RoleId(translatedSid);
                            roles.Add(role);
                        }
                    }
                }
            }
            else
            {
                // For a name without a domain prefix, roles are the values of the standard role
                // claims, one RoleId per claim.
                roles = userAllClaims != null
                    ? userAllClaims.Where(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
                     .Select(c => new RoleId(c.Value)).ToList()
                    : new List<RoleId>();
            }

            if (userAllClaims != null)
            {
                foreach (var email in userAllClaims.Where(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress").Select(c => new KeyValuePair<string, string>(c.Type.ToString(), c.Value)))
                {
                    // Only the first email claim is kept. Later email claims are ignored.
                    if (!properties.ContainsKey("email"))
                    {
                        properties.Add("email", email.Value);
                    }
                }
                // Role and email claims are excluded, so an email appears only under "email". For
                // a repeated claim type, only the first value is kept.
                foreach (var property in userAllClaims.Where(c => c.Type != "http://schemas.microsoft.com/ws/2008/06/identity/claims/role" && c.Type != "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress").Select(c => new KeyValuePair<string, string>(c.Type.ToString(), c.Value)))
                {
                    if (!properties.ContainsKey(property.Key))
                    {
                        properties.Add(property.Key, property.Value);
                    }
                }
            }

            // The guest check runs on the name after any domain prefix is stripped. A name
            // starting with "guest" in any case, e.g. "Guest01", is never treated as
            // authenticated.
            var isAuthenticated = user.Identity != null && user.Identity.IsAuthenticated && !userName.ToString().StartsWith("guest", StringComparison.OrdinalIgnoreCase);

            return new UserInfo(userName, isAuthenticated, roles, properties);
        }
    }
}
