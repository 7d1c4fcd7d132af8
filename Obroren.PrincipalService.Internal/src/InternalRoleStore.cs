/*
 * Provides role management for the principal service on top of a PrincipalStoreIO backend:
 * creating, renaming, deleting and listing roles, and adding, removing and listing role members.
 * Every mutating operation, and role listing, checks the caller through IActionAuthorization for
 * the matching action. Existence checks against storage turn missing or duplicate roles and users
 * into PrincipalServiceException carrying an HTTP status. Listings read the whole list from
 * storage, then replay it as an async stream. Disposal only records a flag.
 */
namespace Obroren.PrincipalService.Internal
{
    using Obroren.PrincipalService.Abstractions;
    using Obroren.Types;

    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    public class InternalRoleStore : IRoleStore, IDisposable
    {
        public static ContainerPath RootPath = new ContainerPath("/roles/");

        private readonly PrincipalStoreIO _storage;
        private readonly IActionAuthorization _security;
        private readonly PrincipalServiceConfiguration _configuruation;

        public InternalRoleStore(
            IOptions<PrincipalServiceConfiguration> config,
            PrincipalStoreIO storage,
            IActionAuthorization actionAuthorization)
        {
            _configuruation = config.Value;
            _security = actionAuthorization;
            _storage = storage;
        }

        async IAsyncEnumerable<IUserInfo> IRoleStore.GetMembersAsync(RoleId roleId, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // RoleId goes straight into string.IsNullOrEmpty, so it converts implicitly to string;
            // null and empty ids both fail here.
            if (string.IsNullOrEmpty(roleId))
            {
                throw new ArgumentNullException(nameof(roleId), Resources.RoleNamesCannotBeBlank);
            }

            // Because this method is an async iterator, this check and the one above run when
            // enumeration starts, not when the method is called.
            if (!await _storage.IsRoleExistsAsync(roleId))
            {
                throw new PrincipalServiceException(HttpStatusCode.NotFound, Resources.RoleNotFound);
            }

            var members = await _storage.GetRoleMembers(roleId);

            // Stored members whose user record no longer exists are skipped silently, so the
            // stream can be shorter than the stored member list.
            await foreach (var member in members.ToAsyncEnumerable())
            {
                if (await _storage.IsUserExistsAsync(member))
                {
                    // Each member that is yielded costs two storage round trips: the existence
                    // check and the user load.
                    yield return await StoreHelper.GetUserAsync(_storage, member, false);
                }
            }
        }

        /// <summary>
        /// The helper validates the name, rejects duplicates, authorizes, then creates.
        /// </summary>
        Task IRoleStore.AddRoleAsync(IUserInfo currentUser, RoleId roleId)
        {
            return AddNewRoleAsync(currentUser, roleId);
        }

        async Task IRoleStore.DeleteAsync(IUserInfo currentUser, RoleId roleId)
        {
            // No existence check runs before the delete, so the caller gets whatever DeleteRole
            // does for a missing role.
            _security.CheckRoleForAction(PrincipalServiceAction.DeleteRole, currentUser);
            await _storage.DeleteRole(roleId);
        }

        async Task<RoleId> IRoleStore.GetRoleAsync(RoleId roleId)
        {
            // Only confirms the role exists; the result is the id that was passed in.
            if (await _storage.IsRoleExistsAsync(roleId) == false)
            {
                throw new PrincipalServiceException(HttpStatusCode.NotFound, Resources.RoleNotFound);
            }

            return roleId;
        }

        /// <summary>
        /// roleId - role we want to rename
        /// newRoleId - new role name
        /// </summary>
        async Task<RoleId> IRoleStore.UpdateAsync(IUserInfo currentUser, RoleId roleId, RoleId newRoleId)
        {
            _security.CheckRoleForAction(PrincipalServiceAction.RenameRole, currentUser);

            if (await _storage.IsRoleExistsAsync(roleId) == false)
            {
                throw new PrincipalServiceException(
                    HttpStatusCode.NotFound,
                    appErrorCode: Obroren.Common.AppErrorCode.RolesStore_UpdateAsync_RoleNotFound,
                    message: Resources.RoleNotFound);
            }

            // Renaming a role to its own name passes the first check but fails this one. For
            // example, renaming "admins" to "admins" throws Conflict.
            if (await _storage.IsRoleExistsAsync(newRoleId))
            {
                throw new PrincipalServiceException(
                    HttpStatusCode.Conflict,
                    appErrorCode: Obroren.Common.AppErrorCode.RolesStore_UpdateAsync_RoleAlreadyExists,
                    message: Resources.RoleAlreadyExists);
            }

            // The rename copies instead of moving. The new role is created, each member is copied,
            // and the old role is deleted last, so members stay reachable under at least one name
            // if a step throws partway.
            await _storage.CreateRoleAsync(newRoleId);

            var members = await _storage.GetRoleMembers(roleId);

            foreach (var member in members)
            {
                await _storage.AddRoleMember(newRoleId, member);
            }

            await _storage.DeleteRole(roleId);

            return newRoleId;
        }

        async IAsyncEnumerable<string> IRoleStore.GetRolesAsync(IUserInfo currentUser, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // As an iterator, the authorization check runs on first enumeration rather than at
            // call time.
            _security.CheckRoleForAction(PrincipalServiceAction.ListRoles, currentUser);

            var roles = await _storage.GetRoleList();

            await foreach (var role in roles.ToAsyncEnumerable())
            {
                yield return role;
            }
        }

        /// <summary>
        /// This query and ExistsAsync below pass straight to storage with no authorization or
        /// argument checks.
        /// </summary>
        async Task<bool> IRoleStore.MemberExistsAsync(RoleId roleId, UserId userId)
        {
            return await _storage.IsRoleMemberExistsAsync(roleId, userId);
        }

        async Task<bool> IRoleStore.ExistsAsync(RoleId roleId)
        {
            return await _storage.IsRoleExistsAsync(roleId);
        }

        async Task IRoleStore.RemoveMemberAsync(IUserInfo currentUser, RoleId roleId, UserId userId)
        {
            try
            {
                // Authorization comes before the existence check, so an unauthorized caller cannot
                // learn whether the role exists.
                _security.CheckRoleForAction(PrincipalServiceAction.DeleteRoleMember, currentUser);

                if (await _storage.IsRoleExistsAsync(roleId) == false)
                {
                    throw new PrincipalServiceException(HttpStatusCode.NotFound, Resources.RoleNotFound);
                }

                await _storage.RemoveRoleMember(roleId, userId);
            }
            catch (PrincipalServiceException)
            {
                // Rethrowing with a bare throw keeps the original exception and its HTTP status.
                // Any other failure is wrapped in a plain Exception, with the failure as its inner
                // exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while deleting member.", ex);
            }
        }

        async Task IRoleStore.AddMemberAsync(IUserInfo currentUser, RoleId roleId, UserId userId)
        {
            try
            {
                _security.CheckRoleForAction(PrincipalServiceAction.AddRoleMember, currentUser);

                // The role is checked before the user. If both are missing, the caller sees the
                // role error, with status Conflict, not NotFound.
                if (await _storage.IsRoleExistsAsync(roleId) == false)
                {
                    throw new PrincipalServiceException(HttpStatusCode.Conflict, Resources.RoleNotFound);
                }

                if (await _storage.IsUserExistsAsync(userId) == false)
                {
                    throw new PrincipalServiceException(HttpStatusCode.NotFound, Resources.UserNotFound);
                }

                await _storage.AddRoleMember(roleId, userId);
            }
            catch (PrincipalServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while writing member.", ex);
            }
        }

        private async Task AddNewRoleAsync(IUserInfo currentUser, string roleName)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException(nameof(roleName), Resources.RoleNamesCannotBeBlank);
            }

            // The duplicate check runs before authorization. An unauthorized caller asking for a
            // name that already exists therefore gets Conflict rather than an authorization
            // failure.
            if (await _storage.IsRoleExistsAsync(roleName))
            {
                throw new PrincipalServiceException(
                    HttpStatusCode.Conflict,
                    Obroren.Common.AppErrorCode.RolesStore_AddRoleAsync_RoleAlreadyExists,
                    Resources.RoleAlreadyExists);
            }

            _security.CheckRoleForAction(PrincipalServiceAction.AddNewRole, currentUser);

            await _storage.CreateRoleAsync(roleName);
        }

        #region IDisposable
        private bool disposedValue;
        /// <summary>
        /// No resources are held. The flag only makes repeated Dispose calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
        #endregion
    }
}
