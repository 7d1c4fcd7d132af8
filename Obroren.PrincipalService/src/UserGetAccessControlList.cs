/*
 * Reports access control for user resources from the security service alone, ignoring the path.
 * Every resource carries a single entry granting administrators everything. A caller's own
 * privilege set holds all privileges for holders of an administrative role and is empty otherwise.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System.Collections.Generic;

namespace Obroren.PrincipalService
{
    internal class UserGetAccessControlList : IReadAccessControlList
    {
        private ISecurity _securityService;

        public UserGetAccessControlList(ISecurity securityService)
        {
            _securityService = securityService;
        }

        public IEnumerable<IAccessControlElement> ReadAllRelatedAcl(UserInfo currentUser, ResourcePath resourcePath)
        {
            // No inherited entries are added, so the related list equals the resource's own list.
            return ReadResourceAcl(resourcePath);
        }

        public IEnumerable<Privilege> ReadCurrentUserPrivilegeSet(UserInfo currentUser, ResourcePath resourcePath)
        {
            var privileges = new List<Privilege>();

            if (_securityService.HasAdministrativeRole(currentUser))
            {
                privileges.Add(Privileges.All);
            }
            // A caller without an administrative role gets an empty list, not an error.
            return privileges;
        }

        public IEnumerable<IAccessControlElement> ReadResourceAcl(ResourcePath resourcePath)
        {
                return new List<IAccessControlElement>() { _securityService.AdministratorsAllGranted };
        }
    }
}
