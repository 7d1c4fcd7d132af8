/*
 * Reports the access control for setting-store resources from the security service alone, without
 * consulting storage. Every resource has the same single-entry list that grants administrators all
 * rights. A user's privilege set is either all privileges or nothing, depending only on the
 * administrative role.
 */
using System.Collections.Generic;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for ReadAccessControlList
    /// </summary>
    internal class ReadAccessControlList : IReadAccessControlList
    {
        private readonly ISecurity _securityService;

        public ReadAccessControlList(ISecurity securityService)
        {
            _securityService = securityService;
        }


        public IEnumerable<IAccessControlElement> ReadAllRelatedAcl(UserInfo currentUser, ResourcePath resourcePath)
        {
            // The current user has no effect on the result; the same fixed list as ReadResourceAcl
            // is returned for every path.
            return ReadResourceAcl(resourcePath);
           
        }

        public IEnumerable<Privilege> ReadCurrentUserPrivilegeSet(UserInfo currentUser, ResourcePath resourcePath)
        {
            // Non-administrators get an empty list rather than null, so callers can enumerate the
            // result without a null check.
            var privileges = new List<Privilege>();
            if (_securityService.HasAdministrativeRole(currentUser))
            {
                privileges.Add(Privileges.All);
            }
            return privileges;
        }

        public IEnumerable<IAccessControlElement> ReadResourceAcl(ResourcePath resourcePath)
        {
            // A new one-element list is built on each call, holding the security service's
            // AdministratorsAllGranted element.
            return new List<IAccessControlElement>{_securityService.AdministratorsAllGranted};
        }
    }
}
