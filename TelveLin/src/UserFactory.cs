/*
 * Builds a UserInfo from a principal and a claim list, choosing the role source by the shape of
 * the identity name. Domain-qualified names take roles from the identity's group SID claims,
 * translated to account names, while other names take roles from role claims in the passed list.
 * Properties come only from the passed claims: one email entry, then every other non-role claim
 * keyed by its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Obroren.Base;

namespace TelveLin
{
    public static class UserFactory
    {
        public static UserInfo CreateUserInfo(this System.Security.Principal.IPrincipal user, IEnumerable<Claim> claims)
        {
            var userName = user.Identity?.Name ?? string.Empty;
            var roles  = new List<RoleInfo>();
            var properties = new Dictionary<string, string>();
            
            // A backslash marks a name like "CORP\jan"; the part after the first backslash, "jan",
            // becomes the user name, and the claims argument is not used for roles here.
            if (userName.Contains('\\'))
            {
                userName = userName.Split('\\')[1];
                
                // == Windows environment
                var groupsList = ((ClaimsIdentity)user.Identity)
                    .Claims
                    .Where(q => q.Type == ClaimTypes.GroupSid)
                    .Select(q => q.Value);
                                
                foreach (var header in groupsList)
                {
                    var accountCode = new System.Security.Principal.SecurityIdentifier(header);
                    string roleName;
                    roleName = accountCode.Translate(typeof(System.Security.Principal.NTAccount)).ToString();

                    // Dropping the domain prefix turns "CORP\Admins" into role "Admins"; a name
                    // without a backslash is kept whole.
                    var roleParts = roleName.Split('\\');
                    if (roleParts.Length > 1)
                    {
                        roleName = roleParts[1];
                    }

                    var r = new RoleInfo(roleName);
                    roles.Add(r);
                }
            }
            else
            {
                // U obyčejném ASP to vypadá takhle:
                roles = claims != null 
                    ? claims.Where(c => c.Type == ClaimTypes.Role)
                            .Map(c => new RoleInfo(c.Value))
                            .ToList()
                    : new List<RoleInfo>();
            }
            
            if (claims != null)
            {
                claims
                    .Where(c => c.Type == ClaimTypes.Email)
                    .Map(c => new KeyValuePair<string, string>(c.Type.ToString(),c.Value))
                    .Iter(kv =>
                    {
                        // Only the first email claim fills the "email" key, and later email claims
                        // are ignored.
                        if (!properties.ContainsKey("email"))
                        {
                            properties.Add("email", kv.Value);
                        }
                    });

                claims
                    .Where(c => c.Type != ClaimTypes.Role 
                                && c.Type != ClaimTypes.Email
                            )
                    .Map(c => new KeyValuePair<string, string>(c.Type.ToString(),c.Value))
                    .Iter(kv =>
                    {
                        // Duplicate claim types keep the first claim's value.
                        if (!properties.ContainsKey(kv.Key))
                        {
                            properties.Add(kv.Key, kv.Value);
                        }
                    });
            }
            // The check uses the stripped name, so "CORP\Guest" counts as unauthenticated. Any
            // name starting with the guest account name, compared ignoring case, is
            // unauthenticated even when the identity is authenticated.
            var isAuthenticated = user.Identity.IsAuthenticated && ! userName.ToString().StartsWith(Constants.PrimaryAccountName.Guest, StringComparison.OrdinalIgnoreCase);
            return new UserInfo(userName, isAuthenticated, roles, properties);
        }
    }
}
