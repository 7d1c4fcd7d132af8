/*
 * Reports access control for role resources from the security service. Every path gets the same
 * one-element list granting all to administrators, and the path is not read when building it.
 */
namespace Obroren.PrincipalService;

using System.Collections.Generic;
using Common;
using Base;
using Base.Interfaces;

public class RoleGetAccessControlList : IReadAccessControlList
{
    private ISecurity _securityService;
    public RoleGetAccessControlList(ISecurity securityService)
    {
        _securityService = securityService;
    }

    public IEnumerable<IAccessControlElement> ReadAllRelatedAcl(UserInfo currentUser, ResourcePath resourcePath)
    {
        return ReadResourceAcl(resourcePath);
    }

    public IEnumerable<Privilege> ReadCurrentUserPrivilegeSet(UserInfo currentUser, ResourcePath resourcePath)
    {
        var privilegeSet = new List<Privilege>();
        // Administrators get the All privilege; any other user gets an empty set rather than an
        // error.
        if (_securityService.HasAdministrativeRole(currentUser))
            privilegeSet.Add(Privileges.All);
        return privilegeSet;
    }

    public IEnumerable<IAccessControlElement> ReadResourceAcl(Common.ResourcePath resourcePath)
    {
        return new List<IAccessControlElement> { _securityService.AdministratorsAllGranted };
    }
}
