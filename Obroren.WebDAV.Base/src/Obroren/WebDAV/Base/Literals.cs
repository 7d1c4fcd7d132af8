/*
 * Collects the string constants the WebDAV code works with: PROPPATCH method and parameter names,
 * namespace strings and the realm, XML element and header names, property names, object types and
 * privileges. Every member is a compile-time const except AllInArray, a static array built once.
 * Nested static classes keep each group apart, so the same text can live in two groups without
 * clashing.
 */
using System.Collections.Generic;

namespace Obroren.WebDAV.Base
{
    public static class Literals
    {
        /// <summary>
        /// PROPPATCH method names; "set" and "remove" are lowercase element names, while the rest
        /// take their text from nameof.
        /// </summary>
        public static class PropPatchMethods
        {
            public const string methodSet = "set";
            public const string methodRemove = "remove";
            /// <summary>
            /// nameof yields the identifier itself, so ResetPassword equals "ResetPassword", and
            /// renaming the constant changes its value.
            /// </summary>
            public const string ResetPassword = nameof(ResetPassword);
            public const string SetPasswordUsingOldPassword = nameof(SetPasswordUsingOldPassword);
            public const string SetPasswordUsingResetCode = nameof(SetPasswordUsingResetCode);
            public const string AddRoleMember = nameof(AddRoleMember);
            public const string RemoveRoleMember = nameof(RemoveRoleMember);

            /// <summary>
            /// Returns the same shared array instance on every call, not a copy.
            /// </summary>
            public static string[] AllInArray { get { return _allInArray; } }
            /// <summary>
            /// Filled once when the class is first used, in the order listed here.
            /// </summary>
            static readonly string[] _allInArray = new[] { methodSet, methodRemove, ResetPassword, SetPasswordUsingOldPassword, AddRoleMember, RemoveRoleMember };
        }

        #region [App constants]

        public static class AppStrings
        {
            public const string Realm = "OBROREN";
            /// <summary>
            /// "DAV:" is the XML namespace name WebDAV defines for its own elements; the two below
            /// use the same colon-terminated form for other namespaces.
            /// </summary>
            public const string DAV_NS = "DAV:";
            public const string ARCHIVE_NS = "ARCHIVE:";
            public const string RETENTION_NS = "RETENTION:";
            /// <summary>
            /// A prefix, not a full namespace: appending a name gives, for example, "meta." +
            /// "author" = "meta.author".
            /// </summary>
            public const string META_NS_PREFIX = "meta.";
        }

        #endregion


        #region [DAV Constants]

        /// <summary>
        /// Element names used in WebDAV XML bodies, plus Depth and Timeout, which name request
        /// headers; HTTP header names compare case-insensitively, so lowercase values still match.
        /// </summary>
        public static class DavLiterals
        {
            public const string     MultiStatus = "multistatus";
            public const string     Status = "status";
            public const string     Response = "response";
            public const string     Href = "href";
            public const string     PropStat = "propstat";
            public const string     Prop = "prop";
            public const string     PropName = "propname";
            public const string     PropNames = "propnames";
            public const string     AllProp = "allprop";
            public const string     All = "all";
            public const string     Principal = "principal";

            public const string     Grant = "grant";
            public const string     Deny = "deny";

            public const string     Privilege = "privilege";

            public const string     Depth = "depth";
            public const string     Timeout = "timeout";

            public const string     Propfind = "propfind";

            public const string     Inherited = "inherited";
            public const string     ExpirationDate = "expirationdate";
            public const string     InvitationList = "invitationlist";
            public const string     Email = "email";
            public const string     Limited = "limited";

        }

        /// <summary>
        /// Property local names, which pair with a namespace such as AppStrings.DAV_NS to form a
        /// full property name; most are lowercase and hyphenated.
        /// </summary>
        public static class DavProperty
        {
            public const string     DisplayName = "displayname";
            public const string     Owner = "owner";
            public const string     Desc = "description";
            public const string     GetContentType = "getcontenttype";
            public const string     GetContentLength = "getcontentlength";
            public const string     CreationDate = "creationdate";
            public const string     GetLastModified = "getlastmodified";
            public const string     IsRoot = "isroot";
            public const string     IsReadOnly = "isreadonly";
            public const string     IsHidden = "ishidden";
            public const string     IsCollection = "iscollection";
            public const string     VersionName = "version-name";
            public const string     Preview = "preview";

            public const string     ResourceType = "resourcetype";

            public const string     Members = "members";
            public const string     Member = "member";

            public const string     Roles = "roles";
            public const string     Role = "role";
            public const string     Name = "name";
            public const string     ACL = "acl";    
            public const string     ACE = "ace";    

            public const string     LockDiscovery = "lockdiscovery";
            public const string     SupportedLock = "supportedlock";

            public const string     ACLRestrictions = "acl-restrictions";
            public const string     PrincipalCollectionSet = "principal-collection-set";
            public const string     RequiredPrincipal = "required-principal";

            /// <summary>
            /// Its value "meta" differs from AppStrings.META_NS_PREFIX only by the trailing dot.
            /// </summary>
            public const string     MetaCollection = "meta";

            public const string     SupportedPrivilegeSet = "supported-privilege-set";
            public const string     CheckedIn = "checked-in";
            public const string     CheckedOut = "checked-out";


            public const string     LockedBy = "locked-by";
            public const string     CurrentUserPrivilegeSet = "current-user-privilege-set";
            /// <summary>
            /// Same text as DavLiterals.Privilege, so the two constants compare equal.
            /// </summary>
            public const string     Privilege = "privilege";

            public const string    Protected = "protected";
            /// <summary>
            /// The one mixed-case value in this class, so a case-sensitive comparison against
            /// "hasadministrativerole" does not match.
            /// </summary>
            public const string    HasAdministrativeRole = "HasAdministrativeRole";
            public const string    CheckSum     = "checksum";


        }

        /// <summary>
        /// Names for kinds of objects; Role shares its "role" text with DavProperty.Role.
        /// </summary>
        public static class ObjectTypes
        {
            public const string Document = "document";
            public const string Collection = "collection";
            public const string Principal = "principal";
            public const string User = "user";
            public const string Role = "role";

        }

        /// <summary>
        /// Privilege names; All has the same "all" value as DavLiterals.All.
        /// </summary>
        public static class Privileges
        {
            public const string     All = "all";
            public const string     List = "list";
            public const string     Add = "add";
            public const string     Preview = "preview";

            public const string     Read = "read";
            public const string     ReadACL = "read-acl";

            public const string     Write = "write";
            public const string     WriteACL = "write-acl";
            public const string     WriteProperties = "write-properties";
            public const string     WriteContent = "write-content";


            public const string     UnLock = "unlock";

            public const string     Bind = "bind";
            public const string     Unbind = "unbind";

            public const string     ReadCurrentUserPrivilegeSet = "read-current-user-privilege-set";
        }



        #endregion


        /// <summary>
        /// Lowercase parameter names kept beside PropPatchMethods; PasswordResetRef's value is
        /// "resetreference", not its constant name.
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
