/*
 * Disposable store for roles and their members. Calls that change a role or its membership take
 * the acting user first, while Exists, GetRole, GetMembers and MemberExists take only identifiers.
 * RolesRoot exposes the container that holds the roles.
 */
using System;
using System.Collections.Generic;
using Obroren.Abstractions;

namespace Obroren.Base.Interfaces;

public interface IRoleStore : IDisposable
{
    void AddRole(UserInfo currentUser, RoleId roleId);

    RoleInfo Update(UserInfo currentUser, RoleId roleId, RoleInfo roleInfo);

    void Delete(UserInfo currentUser, RoleId roleId);

    bool Exists(RoleId roleId);

    RoleInfo GetRole(RoleId roleId);

    /// <summary>
    /// Return all roles in the role store
    /// </summary>
    IEnumerable<string> GetRoles(UserInfo currentUser);

    /// <summary>
    /// Return users of a role
    /// </summary>
    IEnumerable<UserInfo> GetMembers(RoleId roleId);

    bool MemberExists(RoleId roleId, UserId userId);

    void AddMember(UserInfo currentUser, RoleId roleId, UserId userId);

    void RemoveMember(UserInfo currentUser, RoleId roleId, UserId userId);

    IContainer RolesRoot();
}
