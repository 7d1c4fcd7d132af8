/*
 * Wraps Windows directory access, to either the local machine's account store or an Active
 * Directory domain, behind static calls for listing groups, checking that users and groups exist,
 * enumerating users and checking passwords by LDAP bind. Every method that touches the directory
 * opens its own PrincipalContext or DirectoryEntry inside using blocks, so no connection is kept
 * between calls. User lookups reduce a UserId to the text before the first '@', search by SAM
 * account name and pass the found principal to UserOperations.GetUserInfo to build the returned
 * IUserInfo.
 */
using System.Net;
using System.Runtime.Versioning;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Claims;


using Obroren.Types;
using Obroren.PrincipalService.Abstractions;
using static Obroren.PrincipalService.Abstractions.Constants;

namespace Obroren.PrincipalService.NTLM
{
    /// <summary>
    /// Marked Windows-only because nearly every member calls System.DirectoryServices, which works
    /// only on Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static class NTLMHelper
    {
        /// <summary>
        /// Get the current domain name. If this machine is a domain member the domain name is returned, else an empty string is returned.
        /// </summary>
        public static string GetNTDomainName()
        {
            try
            {
                // A machine that is not joined to a domain raises
                // ActiveDirectoryObjectNotFoundException here. Any other exception reaches the
                // caller, which includes the NTLMRoleStore constructor.
                return System.DirectoryServices.ActiveDirectory.Domain
                    .GetComputerDomain().Name;
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {
                // This is the work around to allow running on nonAd machine.
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns the SAM account name of each group in the named machine's local store. Results
        /// that are not a GroupPrincipal are skipped. The list is complete before the context is
        /// disposed, so it stays usable after return.
        /// </summary>
        internal static List<string> GetGroupsFromMachine(string machineName)
        {
            var ret = new List<string>();

            using (PrincipalContext ctx = new PrincipalContext(ContextType.Machine, machineName))
            {
                // A GroupPrincipal with no properties set acts as a match-everything query filter,
                // so the searcher returns every group in the context.
                using (PrincipalSearcher searcher = new PrincipalSearcher(new GroupPrincipal(ctx)))
                {
                    foreach (var queryResult in searcher.FindAll())
                    {
                        if (queryResult is GroupPrincipal gp)
                        {
                            ret.Add(gp.SamAccountName);
                        }
                    }
                }
            }

            return ret;
        }
       

        /// <summary>
        /// Same enumeration as GetGroupsFromMachine but against the domain, so every group name in
        /// the domain is loaded into memory at once.
        /// </summary>
        internal static List<string> GetGroupsFromDomain(string domainName)
        {
            var ret = new List<string>();

            using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain, domainName))
            {
                using (PrincipalSearcher searcher = new PrincipalSearcher(new GroupPrincipal(ctx)))
                {
                    foreach (var queryResult in searcher.FindAll())
                    {
                        if (queryResult is GroupPrincipal gp)
                        {
                            ret.Add(gp.SamAccountName);
                        }
                    }
                }
            }

            return ret;
        }

        public static bool IsUserExistsFromMachine(UserId userId, string machineName)
        {
            // Splitting on '@' and keeping element 0 turns "user1@corp" into "user1". A UserId
            // without '@' is used whole, because Split then returns a one-element array.
            var accountName = userId.ToString().Split('@');
            using (var context = new PrincipalContext(ContextType.Machine, machineName))
            {
                // FindByIdentity returns null when no account matches, and that null becomes
                // false.
                return UserPrincipal.FindByIdentity(context, System.DirectoryServices.AccountManagement.IdentityType.SamAccountName, accountName[0]) != null;
            }
        }

        public static bool IsUserExistsFromDomain(UserId userId, string domainName)
        {
            var accountName = userId.ToString().Split('@');
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                return UserPrincipal.FindByIdentity(context, System.DirectoryServices.AccountManagement.IdentityType.SamAccountName, accountName[0]) != null;
            }
        }

        public static IUserInfo GetUserPrincipalFromMachine(UserId userId, bool withRoles)
        {
            // This context is created without a machine name, so it targets the local computer's
            // account store.
            using (var context = new PrincipalContext(ContextType.Machine))
            {
                return GetUserPrincipal(userId, context, withRoles);
            }
        }

        public static IUserInfo GetUserPrincipalFromDomain(UserId userId, string domainName, bool withRoles)
        {
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                return GetUserPrincipal(userId, context, withRoles);
            }
        }

        /// <summary>
        /// User may be null when no account matches. GetUserInfo receives it as is, so how a
        /// missing user is reported is decided there.
        /// </summary>
        public static IUserInfo GetUserPrincipal(UserId userId, PrincipalContext principalContext, bool withRoles)
        {
            var accountName = userId.ToString().Split('@');
            var user = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, accountName[0]);
            return UserOperations.GetUserInfo(userId, user, withRoles);
        }
        
        public static bool IsGroupExistsFromMachine(RoleId groupId)
        {
            using (var context = new PrincipalContext(ContextType.Machine))
            {
                // Groups are matched by IdentityType.Name, whereas users are matched by SAM
                // account name, so the role id must equal the group's name.
                return GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupId.ToString()) != null;
            }
        }

        public static bool IsGroupExistsFromDomain(RoleId groupId, string domainName)
        {
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                return GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupId.ToString()) != null;
            }
        }

        public static List<IUserInfo> GetUsersFromMachine(string machineName, bool withRoles)
        {
            using (var context = new PrincipalContext(ContextType.Machine, machineName))
            {
                return GetUsersFromAuthority(context, withRoles);
            }
        }

        public static List<IUserInfo> GetUsersFromDomain(string domainName, string? domainUserFilter, bool withRoles)
        {
            // domainUserFilter is passed as the PrincipalContext container argument, which limits
            // the search to that directory container. Null uses the domain's default container.
            using (var context = new PrincipalContext(ContextType.Domain, domainName, domainUserFilter))
            {
                return GetUsersFromAuthority(context, withRoles);
            }
        }

        /// <summary>
        /// Builds one IUserInfo per user principal in the context, keyed by its SAM account name
        /// cast to UserId. Any failure, including one raised while building a single user's info,
        /// discards the partial list. The failure is rethrown as an InternalServerError
        /// PrincipalServiceException that carries the full exception text.
        /// </summary>
        public static List<IUserInfo> GetUsersFromAuthority(PrincipalContext principalContext, bool withRoles)
        {
            try
            {
                var retList = new List<IUserInfo>();
                using (var searcher = new PrincipalSearcher(new UserPrincipal(principalContext)))
                {
                    foreach (var searchResult in searcher.FindAll())
                    {
                        if (searchResult is UserPrincipal up)
                        {
                            var userInfo = UserOperations.GetUserInfo((UserId)up.SamAccountName, up, withRoles);
                            retList.Add(userInfo);
                        }
                    }
                }
                
                return retList;
            }
            catch (Exception exc)
            {
                throw new PrincipalServiceException(HttpStatusCode.InternalServerError, exc.ToString());
            }
        }

        public static bool AuthenticateUserByMachine(string machineName, string username, string pwd)
        {
            // RootDSE is read without explicit credentials to learn the default naming context.
            // That value, for example DC=corp,DC=local, becomes the base path of the authenticated
            // entry.
            using (DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + machineName + "/RootDSE"))
            {
                // Fetch the value of schema naming context
                var rootingNamingContext = dirEntry.Properties["defaultNamingContext"]?.Value as string ?? String.Empty;
                using (var entry = new DirectoryEntry("LDAP://" + machineName + "/" + rootingNamingContext, machineName + "\\" + username, pwd, AuthenticationTypes.Secure))
                {
                    // Bind to the native AdsObject to force authentication.
                    _ = entry.NativeObject;
                    // Now search
                    using (DirectorySearcher mySearcher = new DirectorySearcher(entry))
                    {
                        // Here searching in Machine only so using Attribute 'SAMAccountName'
                        // if Domain than we can User attribute 'userPrincipleName'
                        mySearcher.Filter = "(SAMAccountName=" + EscapeLdapFilterValue(username) + ")";

                        // No size limit, reads all objects
                        mySearcher.PageSize = 1000;

                        // Let searcher know which properties are to be loaded from the entry
                        mySearcher.PropertiesToLoad.Add("cn");

                        // Search result
                        var searchResult = mySearcher.FindOne();

                        // This line is reached only after a successful bind, so false here means
                        // the credentials were accepted but no account with that SAM name exists
                        // under the naming context.
                        if (searchResult == null)
                        {
                            return false;
                        }
                    }
                    
                    entry.Close();
                }

                dirEntry.Close();
            }

            return true;
        }

        public static bool AuthenticateUserByDomain(string domainName, string username, string pwd)
        {
            try
            {
                using (DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + domainName + "/RootDSE"))
                {
                    // Fetch the value of schema naming context
                    var rootingNamingContext = dirEntry.Properties["defaultNamingContext"]?.Value as string ?? String.Empty;
                    using (var entry = new DirectoryEntry("LDAP://" + domainName + "/" + rootingNamingContext, domainName + "\\" + username, pwd, AuthenticationTypes.Secure))
                    {
                        // Bind to the native AdsObject to force authentication.
                        _ = entry.NativeObject;
                        // Now search
                        using (DirectorySearcher mySearcher = new DirectorySearcher(entry))
                        {
                            // Here searching in Machine only so using Attribute 'SAMAccountName'
                            // if Domain than we can User attribute 'userPrincipleName'
                            mySearcher.Filter = "(SAMAccountName=" + EscapeLdapFilterValue(username) + ")";

                            // No size limit, reads all objects
                            mySearcher.PageSize = 1000;

                            // Let searcher know which properties are to be loaded from the entry
                            mySearcher.PropertiesToLoad.Add("cn");

                            // Search result
                            var searchResult = mySearcher.FindOne();

                            if (searchResult == null)
                            {
                                return false;
                            }
                        }
                        entry.Close();
                    }
                    dirEntry.Close();
                }
                return true;
            }
            catch (System.Runtime.InteropServices.ExternalException e)
            {
                // Only the error code named here as the logon failure becomes an Unauthorized
                // PrincipalServiceException with InvalidLogon. Any other interop or COM error is
                // rethrown unchanged.
                const int logonFailureCode = unchecked((int)0x8007052E);
                if (e.ErrorCode == logonFailureCode)
                {
                    throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Obroren.Common.AppErrorCode.InvalidLogon, Resources.LogonDenied);
                }

                throw;
            }
        }

        /// <summary>
        /// Replaces characters that have meaning in an LDAP filter with a backslash and two hex
        /// digits. For example, "a*b" becomes "a\2ab", which matches only that literal name rather
        /// than acting as a wildcard. Each input character is visited once, so backslashes added
        /// here are never escaped again. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var sb = new System.Text.StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }
    }
}
