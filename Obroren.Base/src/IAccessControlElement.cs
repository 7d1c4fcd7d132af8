/*
 * Describes one access control entry: whether a principal is granted privileges on a resource
 * path, with an optional expiration, a protection flag, and whether the entry propagates to
 * sub-elements.
 */
using System;
using System.Collections.Generic;
using Obroren.Types;

namespace Obroren.Base
{
    public interface IAccessControlElement
    {
        bool Granted { get; set; }

        PrincipalName PrincipalName { get; set; }

        bool ProtectedAce { get; set; }

        /// <summary>
        /// There is no setter; the interface offers ClearPrivileges, AddPrivilege and
        /// AddPrivilegeMany for changing the contents.
        /// </summary>
        IList<Privilege> Privileges { get; }

        void ClearPrivileges();

        void AddPrivilege(Privilege privilege);

        void AddPrivilegeMany(IEnumerable<Privilege> privileges);

        DateTime? ExpirationDate { get; set; }

        string InvitationList { get; set; }

        ResourcePath ResourcePath { get; set; }

        bool PropagateToSubElements { get; set; }
    }


}
