/*
 * Groups the string constants shared by request parsing and response writing. They cover PROPPATCH
 * method names, namespace and app strings, WebDAV element and property names, privilege names, and
 * parameter names for the password methods. The case of these strings matters. PropFindRequest
 * compares element local names exactly, and PropPatchRequest matches method names exactly against
 * AllInArray, so these values decide what clients must send.
 */
namespace Obroren.Web.DAV.Server
{
    public static class Literals
    {
        public static class PropPatchMethods
        {
            public const string methodSet = "set";
            public const string methodRemove = "remove";
            public const string ResetPassword = "ResetPassword";
            public const string SetPasswordUsingOldPassword = "SetPasswordUsingOldPassword";
            public const string SetPasswordUsingResetCode = "SetPasswordUsingResetCode";
            public const string AddRoleMember = "AddRoleMember";
            public const string RemoveRoleMember = "RemoveRoleMember";
            /// <summary>
            /// ParseRequest matches element names against this array ordinally. So set and remove
            /// must arrive in lowercase, and the other methods in exactly this PascalCase. A
            /// matched name is then stored lowercased.
            /// </summary>
            public static string[] AllInArray = new string[] { methodSet, methodRemove, ResetPassword, SetPasswordUsingOldPassword, SetPasswordUsingResetCode, AddRoleMember, RemoveRoleMember }; 
        }
        /// <summary>
        /// DAV_NS is the WebDAV XML namespace name. META_NS_PREFIX equals the "meta." prefix that
        /// PropPatchRequest tests, ignoring case, to decide which properties carry name/value
        /// dictionaries.
        /// </summary>
        public static class AppStrings
        {
            public const string Realm = "OBROREN";
            // ReSharper disable once InconsistentNaming
            public const string DAV_NS = "DAV:";
            // ReSharper disable once InconsistentNaming
            public const string ARCHIVE_NS = "ARCHIVE:";
            // ReSharper disable once InconsistentNaming
            public const string RETENTION_NS = "RETENTION:";
            // ReSharper disable once InconsistentNaming
            public const string META_NS_PREFIX = "meta.";
        }

        /// <summary>
        /// Element names are looked up by local name only. PropFindRequest uses Prop, PropNames and
        /// AllProp to classify a request body, so changing any of them changes which bodies it
        /// recognises.
        /// </summary>
        public static class DavLiterals
        {
            public const string MultiStatus = "multistatus";
            public const string Status = "status";

            public const string Response = "response";
            public const string Href = "href";
            public const string PropStat = "propstat";
            public const string Prop = "prop";
            public const string PropName = "propname";
            /// <summary>
            /// PropFindRequest checks for this plural form; PropName is a separate constant.
            /// </summary>
            public const string PropNames = "propnames";
            public const string AllProp = "allprop";
            public const string All = "all";

            public const string Principal = "principal";
            public const string Grant = "grant";
            public const string Deny = "deny";
            public const string Privilege = "privilege";

            public const string Depth = "depth";
            public const string Timeout = "timeout";
            public const string Propfind = "propfind";

            public const string Inherited = "inherited";

            public const string ExpirationDate = "expirationdate";
            public const string InvitationList = "invitationlist";
            public const string Email = "email";
        }
        /// <summary>
        /// Property names written back in propstat entries. The switch in PropPatchRequest matches
        /// the same lowercase text for owner, description, creationdate, ishidden and isreadonly
        /// using literals of its own. Renaming a constant here changes the response name but not
        /// what the switch accepts.
        /// </summary>
        public static class DavProperty
        {
            public const string DisplayName = "displayname";
            public const string Owner = "owner";
            public const string Desc = "description";
            public const string GetContentType = "getcontenttype";
            public const string GetContentLength = "getcontentlength";
            public const string CreationDate = "creationdate";
            public const string GetLastModified = "getlastmodified";
            public const string IsRoot = "isroot";
            public const string IsReadOnly = "isreadonly";
            public const string IsHidden = "ishidden";
            public const string IsCollection = "iscollection";
            public const string VersionName = "version-name";
            public const string ResourceType = "resourcetype";
            public const string Members = "members";
            public const string Member = "member";
            public const string Roles = "roles";
            public const string Role = "role";
            public const string Name = "name";
            public const string ACL = "acl";
            public const string ACE = "ace";
            public const string LockDiscovery = "lockdiscovery";
            public const string SupportedLock = "supportedlock";

            public const string ACLRestrictions = "acl-restrictions";
            public const string PrincipalCollectionSet = "principal-collection-set";
            public const string RequiredPrincipal = "required-principal";
            public const string MetaCollection = "meta-collection";

            public const string SupportedPrivilegeSet = "supported-privilege-set";
            public const string CheckedIn = "checked-in";
            public const string CheckedOut = "checked-out";
            public const string LockedBy = "locked-by";
            public const string CurrentUserPrivilegeSet = "current-user-privilege-set";
            public const string Privilege = "privilege";
            public const string Protected = "protected";
            public const string HasAdministrativeRole = "HasAdministrativeRole";
        }

        /// <summary>
        /// Privilege element names, all lowercase with parts joined by hyphens.
        /// </summary>
        public static class Privileges
        {
            public const string All = "all";
            public const string List = "list";
            public const string Read = "read";
            public const string ReadACL = "read-acl";
            public const string Write = "write";
            public const string WriteACL = "write-acl";
            public const string WriteProperties = "write-properties";
            public const string WriteContent = "write-content";
            public const string UnLock = "unlock";
            public const string Bind = "bind";
            public const string Unbind = "unbind";
            public const string ReadCurrentUserPrivilegeSet = "read-current-user-privilege-set";

        }

        /// <summary>
        /// Parameter keys for the password methods. They must stay lowercase to match, because
        /// ParseRequest lowercases every property name; OldPassword in a request, for example, is
        /// stored as oldpassword.
        /// </summary>
        public static class PropPatchMethodParameters
        {
            public const string Password = "password";
            public const string OldPassword = "oldpassword";
            public const string NewPassword = "newpassword";
            public const string PasswordResetRef = "resetreference";
        }
    }
}
