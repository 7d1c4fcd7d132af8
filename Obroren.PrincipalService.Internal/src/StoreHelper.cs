/*
 * User details are assembled from PrincipalStoreIO. A guest shortcut is checked first, then an
 * existence check, optional role lookup and claims read from an XML property. A user's roles are
 * found by asking every role whether it holds a member file for that user. The claims XML is
 * flattened into a dictionary whose incoming key names are partly renamed.
 */
using System.Xml.Linq;

using Obroren.HelperLibrary;
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;

namespace Obroren.PrincipalService.Internal;

internal class StoreHelper
{

    /// <summary>
    /// Backslashes become '/', the base path is removed with TrimStart, one trailing slash is
    /// dropped and only the last segment is kept. Because index must be above 0, a lone leading
    /// slash stays: "/admin" comes back unchanged.
    /// </summary>
    static string GetObjectName(string objectBasePath, string objectPath)
    {
        if (objectPath.IndexOf('\\') > -1)
            objectPath = objectPath.Replace('\\', '/');

        objectPath = objectPath.TrimStart(objectBasePath);
        if (objectPath.EndsWith("/") || objectPath.EndsWith("\\"))
            objectPath = objectPath[..^1];

        var index = objectPath.LastIndexOfAny("/\\".ToCharArray());
        if (index > 0)
            objectPath = objectPath[(index + 1)..];
        return objectPath;
    }



    internal static Task<IEnumerable<string>> GetAllRolesAsync(PrincipalStoreIO storage)
    {
        return storage.GetRoleList();
    }

    internal static async Task<IUserInfo> GetUserAsync(PrincipalStoreIO storage, string userId, bool withRoles)
    {
        // "guest" is matched without regard to case and answered without touching the store, with
        // no roles or claims.
        if (userId.Equals("guest", StringComparison.OrdinalIgnoreCase))
            return new UserInfo("guest", false, null, null);
        if (!await storage.IsUserExistsAsync((UserId)userId))
            throw new PrincipalServiceException(System.Net.HttpStatusCode.NotFound, Resources.UserNotFound);

        var roles = withRoles ?
            await GetUserRolesInternalAsync(storage, (UserId)userId) :
            new List<RoleId>();

        // A null result means the claims file is missing or blank. That yields a user with no
        // claims data rather than an error.
        var userDataXml = await storage.GetPropertyValueAsync((UserId)userId, InternalUserStore._metaNameUserClaims, null);
        if (userDataXml == null)
            return new UserInfo(userId, false, roles, null);

        var userData = ParseUserData(userDataXml);

        return new UserInfo(userId, false, roles, userData);
    }


    internal static async Task<List<RoleId>> GetUserRolesInternalAsync(PrincipalStoreIO storage, UserId userId)
    {
        var roleNames = await GetAllRolesAsync(storage);

        List<RoleId> userRoles = new();
        // One membership check runs per role, so the cost grows with the number of roles in the
        // store.
        foreach (var roleName in roleNames)
        {
            if (await storage.IsRoleMemberExistsAsync((RoleId)roleName, userId))
                userRoles.Add(new(roleName));
        }

        return userRoles;
    }

    public static Dictionary<string, string>? ParseUserData(string userDataXml)
    {


        var kvPairs = new Dictionary<string, string>();

        // Descendants walks every depth, so nested elements also become keys, and a parent's Value
        // joins its children's text. XML that cannot be parsed makes XDocument.Parse throw, and
        // nothing here catches it.
        var elements = XDocument.Parse(userDataXml).Root?.Descendants() ?? null;

        if (elements != null)
            foreach (var kv in elements)
            {
                var key = kv.Name.LocalName;
                // Names are renamed without regard to case: email becomes emailaddress, givenName
                // becomes givenname and familyname becomes surname.
                if (key.Equals("email", StringComparison.OrdinalIgnoreCase))
                    key = "emailaddress";
                if (key.Equals("givenName", StringComparison.OrdinalIgnoreCase))
                    key = "givenname";
                if (key.Equals("familyname", StringComparison.OrdinalIgnoreCase))
                    key = "surname";

                var value = kv.Value;
                // After renaming, the first element with a given key wins. If both email and
                // emailaddress appear, the earlier one is kept and the later one is skipped.
                if (!string.IsNullOrEmpty(key) && value != null && !kvPairs.ContainsKey(key))
                    kvPairs.Add(key, value);
            }
        return kvPairs;
    }
}
