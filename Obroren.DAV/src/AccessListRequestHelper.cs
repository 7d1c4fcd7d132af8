/*
 * Turns parsed ACL request data into access control elements. ConvertACLRequest walks each
 * incoming entry, normalizes its principal name and skips the admin role. It emits a separate
 * granted element and a separate denied element whenever that side has privileges. GetPrivileges
 * flattens the privilege flags into Privilege values, and AddPriv keeps that list free of
 * duplicates.
 */
using System;
using Obroren.Base;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Types;
using Obroren.WebDAV.Abstractions;
using System.Collections.Generic;

// ReSharper disable ForCanBeConvertedToForeach

namespace Obroren.DAV
{
    internal static class AccessListRequestHelper
    {
        internal static IEnumerable<IAccessControlElement> ConvertACLRequest(IACEData[] accessControlElementList, PrincipalName adminRoleURI)
        {
            var acl = new List<IAccessControlElement>();

            // A null list yields an empty sequence rather than null, so callers can enumerate the
            // result without checking.
            if (accessControlElementList == null)
                return acl;

            foreach (var ace in accessControlElementList)
            {
                // Add prefix for user name 
                var principalName = ace.Principal?.PrincipalName;

                if (principalName == null) 
                    continue;

                // Bare names are treated as users, so "reader" becomes "/users/reader". Names such
                // as "/roles/x" or "/USERS/x" pass unchanged because the prefix check ignores
                // case.
                if (!principalName.StartsWithAny(new[] { @"/users/", @"/roles/" }, StringComparison.OrdinalIgnoreCase))
                {
                    principalName = @"/users/" + principalName;
                }

                // This comparison runs after prefixing and ignores case, so an entry that names
                // the admin role produces no element from this conversion.
                if (principalName.Equals((string)adminRoleURI, StringComparison.OrdinalIgnoreCase))
                    continue;

                // Grant privileges
                if (ace.Grant?.Privileges != null && ace.Grant.Privileges.Length > 0)
                {
                    // One entry can produce two elements, a grant and a deny, that share
                    // principal, expiry and invitation list. PropagateToSubElements is true unless
                    // the entry's limited marker is present. Invitation emails are joined with
                    // semicolons, or left empty when there are none.
                    var newAce = new AccessControlElement
                    {
                        Granted = true,
                        PrincipalName = (PrincipalName)principalName,
                        ExpirationDate = ace.ExpirationDate.TryParseAsDateTime(),
                        InvitationList = ace.InvitationList?.Emails == null ? string.Empty : string.Join(";", ace.InvitationList.Emails),
                        PropagateToSubElements = ace.limited == null
                    };
                    newAce.AddPrivilegeMany(GetPrivileges(ace.Grant.Privileges));
                    acl.Add(newAce);
                }

                // Deny privileges
                if (ace.Deny?.Privileges != null && ace.Deny.Privileges.Length > 0)
                {
                    var newAce = new AccessControlElement
                    {
                        Granted = false,
                        PrincipalName = (PrincipalName)principalName,
                        ExpirationDate = ace.ExpirationDate.TryParseAsDateTime(),
                        InvitationList = ace.InvitationList?.Emails == null ? string.Empty : string.Join(";", ace.InvitationList.Emails),
                        PropagateToSubElements = ace.limited == null
                    };
                    newAce.AddPrivilegeMany(GetPrivileges(ace.Deny.Privileges));
                    acl.Add(newAce);
                }
            }

            return acl;
        }

        /// <summary>
        /// Each privilege data item can set several flags, and every non-null flag maps to its
        /// Privilege. Flags repeated across items are added once, in the fixed order below.
        /// </summary>
        private static IList<Privilege> GetPrivileges(IPrivilegeData[] privilegedataset)
        {
            var privs = new List<Privilege>();

            foreach (var p in privilegedataset)
            {
                AddPriv(p.All, Privileges.All, privs);
                AddPriv(p.List, Privileges.List, privs);
                AddPriv(p.Add, Privileges.Add, privs);
                AddPriv(p.Preview, Privileges.Preview, privs);
                AddPriv(p.Read, Privileges.Read, privs);
                AddPriv(p.ReadContent, Privileges.ReadContent, privs);
                AddPriv(p.ReadAcl, Privileges.ReadACL, privs);
                AddPriv(p.Write, Privileges.Write, privs);
                AddPriv(p.WriteAcl, Privileges.WriteACL, privs);
                AddPriv(p.WriteProperties, Privileges.WriteProperties, privs);
                AddPriv(p.WriteContent, Privileges.WriteContent, privs);
                AddPriv(p.Unlock, Privileges.UnLock, privs);
                AddPriv(p.ReadCurrentuserPrivilegeSet, Privileges.ReadCurrentUserPrivilegeSet, privs);
            }

            return privs;
        }

        private static void AddPriv(object obj, Privilege privilege, IList<Privilege> privileges)
        {
            if (obj == null)
                return;

            // A linear scan by Value keeps duplicates out; for example, two items that both set
            // Read yield a single Read entry.
            for (var i = 0; i < privileges.Count; i++)
            {
                if (privileges[i].Value == privilege.Value)
                    return;
            }

            privileges.Add(privilege);
        }
    }
}
