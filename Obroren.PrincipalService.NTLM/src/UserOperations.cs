using System.DirectoryServices.AccountManagement;
using System.Net;
using System.Runtime.Versioning;
using System.Security.Claims;
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;

namespace Obroren.PrincipalService.NTLM;

[SupportedOSPlatform("windows")]
internal static class UserOperations
{
    /// <summary>
    /// Builds an IUserInfo from a directory principal. A null principal means the account was not
    /// found and becomes NotFound.
    /// </summary>
    public static IUserInfo GetUserInfo(UserId userId, UserPrincipal userPrincipal, bool withRoles)
    {
        if (userPrincipal == null)
        {
            throw new PrincipalServiceException(HttpStatusCode.NotFound, "User with this accountName '" + userId + "' not found.");
        }

        try
        {
            // Only properties that are set become claims, so a missing key means the directory had
            // no value.
            Dictionary<string, string> claims = new();

            if (userPrincipal.Name != null)
            {
                claims.Add("name", userPrincipal.Name);
            }

            if (userPrincipal.DisplayName != null)
            {
                claims.Add("displayName", userPrincipal.DisplayName);
            }

            if (userPrincipal.GivenName != null)
            {
                claims.Add("givenname", userPrincipal.GivenName);
            }

            if (userPrincipal.Description != null)
            {
                claims.Add("description", userPrincipal.Description);
            }

            if (userPrincipal.EmailAddress != null)
            {
                claims.Add("emailAddress", userPrincipal.EmailAddress);
            }

            if (userPrincipal.Enabled != null)
            {
                // Stored as lowercase "true" or "false".
                claims.Add("enabled", userPrincipal.Enabled.Value ? "true" : "false");
            }

            // Roles are null, not an empty list, when they were not requested.
            var roles = withRoles ? GetRoleNames(userPrincipal) : null;

            UserInfo user = new(userId, false, roles, claims);

            return user;

        }
        catch( Exception ex)
        {
            // Any failure while reading properties or groups, including the group lookup, becomes
            // InternalServerError.
            throw new PrincipalServiceException(HttpStatusCode.InternalServerError, ex.ToString());
        }
    }

    internal static List<RoleId> GetRoleNames(UserPrincipal userPrincipal)
    {
        List<RoleId> roleIds = new();
        foreach (var item1 in userPrincipal.GetGroups())
        {
            var accountName = item1.Name;
            // A group name such as "DOMAIN\Editors" becomes "Editors". A name without a backslash
            // is kept whole, and for "A\B\C" only "B" is kept.
            var accountNameParts = accountName.Split(@"\".ToCharArray());
            if (accountNameParts.Length>1)
            {
                accountName = accountNameParts[1];
            }
            roleIds.Add(new RoleId(accountName));
        }

        return roleIds;
    }

    /// <summary>
    /// Uses the same name trimming as GetRoleNames, so the two must stay in step. Each group
    /// becomes a standard role claim with a string value type.
    /// </summary>
    internal static IEnumerable<Claim> GetRoles(UserPrincipal userPrincipal)
    {
        List<Claim> roles = new();

        foreach( var item1 in userPrincipal.GetGroups() )
        {
            var accountName = item1.Name;
            var accountNameParts = accountName.Split(@"\".ToCharArray());
            if( accountNameParts.Length > 1 )
            {
                accountName = accountNameParts[1];
            }
            roles.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", accountName, "http://www.w3.org/2001/XMLSchema#string"));
        }
        return roles;
    }
}
