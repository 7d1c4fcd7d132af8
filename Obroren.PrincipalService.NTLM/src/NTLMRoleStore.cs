/*
 * Implements IRoleStore over Windows groups in read-only mode: roles are group names, looked up in
 * the domain when RoleManagementAuthority is Domain and on the local machine otherwise. The
 * machine and domain names are captured once in the constructor and reused for every call. Only
 * the existence check, single-role lookup and role listing reach the directory, through
 * NTLMHelper. Membership and write operations fail with a BadRequest PrincipalServiceException
 * that directs changes to Active Directory. Errors are mostly returned as faulted tasks, but
 * GetMembersAsync throws directly.
 */
using System.Net;
using System.Security.Claims;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

using Microsoft.Extensions.Options;

using Obroren.Types;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.PrincipalService.NTLM
{
    [SupportedOSPlatform("windows")]
    public class NTLMRoleStore : IRoleStore, IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// Empty when the machine is not in a domain, as returned by NTLMHelper.GetNTDomainName.
        /// </summary>
        private readonly string _domainName = String.Empty;
        readonly string _machineName = String.Empty;

        readonly IActionAuthorization _actionAuthorization;
        readonly NtlmPrincipalServiceOptions _ntlmPrincipalServiceOptions;

        public static ContainerPath RootPath = new ContainerPath("/roles/");

        public NTLMRoleStore(
            IOptions<PrincipalServiceConfiguration> config,
            IActionAuthorization actionAuthorization
        )
        {
            _machineName = System.Environment.MachineName;
            // The domain lookup runs at construction, so creating the store on a domain member
            // contacts Active Directory. Any error other than the not-joined case escapes from the
            // constructor.
            _domainName = NTLMHelper.GetNTDomainName();
            _ntlmPrincipalServiceOptions = config.Value.NtlmPrincipalServiceOptions;
            _actionAuthorization = actionAuthorization;
        }

        Task<bool> IRoleStore.ExistsAsync(RoleId roleId)
        {
            try
            {
                // Only Domain selects the domain; any other setting uses the local machine.
                // Errors become a faulted task instead of being thrown, so callers see them when
                // awaiting.
                return Task.FromResult(_ntlmPrincipalServiceOptions.RoleManagementAuthority == RoleManagementAuthority.Domain ?
                    NTLMHelper.IsGroupExistsFromDomain(roleId, _domainName) :
                    NTLMHelper.IsGroupExistsFromMachine(roleId));
            }
            catch (Exception exc)
            {
                return Task.FromException<bool>(exc);
            }
        }

        /// <summary>
        /// Confirms the group exists and returns the given id unchanged. A missing group becomes a
        /// NotFound PrincipalServiceException inside the returned task, not a thrown exception.
        /// </summary>
        Task<RoleId> IRoleStore.GetRoleAsync(RoleId roleId)
        {
            try
            {
                var exists = _ntlmPrincipalServiceOptions.RoleManagementAuthority == RoleManagementAuthority.Domain ?
                    NTLMHelper.IsGroupExistsFromDomain(roleId, _domainName) :
                    NTLMHelper.IsGroupExistsFromMachine(roleId);

                if (!exists)
                {
                    return Task.FromException<RoleId>(new PrincipalServiceException(HttpStatusCode.NotFound, Resources.RoleNotFound));
                }

                return Task.FromResult(roleId);
            }
            catch (Exception exc)
            {
                return Task.FromException<RoleId>(exc);
            }
        }

        /// <summary>
        /// Because this is an async iterator, the permission check runs on the first MoveNextAsync
        /// rather than at call time. Any exception from CheckRoleForAction therefore appears when
        /// enumeration starts.
        /// </summary>
        async IAsyncEnumerable<string> IRoleStore.GetRolesAsync(IUserInfo currentUser, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            _actionAuthorization.CheckRoleForAction(PrincipalServiceAction.ListRoles, currentUser);

            // The whole group list is fetched synchronously before the first item is yielded.
            // Cancellation is checked once before yielding and again between items, not during the
            // directory query.
            var list = _ntlmPrincipalServiceOptions.RoleManagementAuthority == RoleManagementAuthority.Domain
                ? NTLMHelper.GetGroupsFromDomain(_domainName)
                : NTLMHelper.GetGroupsFromMachine(_machineName);

            cancellationToken.ThrowIfCancellationRequested();
            await foreach (var item in list.ToAsyncEnumerable().WithCancellation(cancellationToken))
                yield return item;
        }

        IAsyncEnumerable<IUserInfo> IRoleStore.GetMembersAsync(RoleId roleId, CancellationToken cancellationToken)
        {
            // Not an async method, so this exception is thrown at the call itself, before any
            // enumeration. The other unsupported operations instead return faulted tasks.
            throw new PrincipalServiceException(HttpStatusCode.BadRequest, "Member services only managed by Active Directory.");
        }

        Task<bool> IRoleStore.MemberExistsAsync(RoleId roleId, UserId userId)
        {
            return Task.FromException<bool>(new PrincipalServiceException(HttpStatusCode.BadRequest, "Member services only managed by Active Directory."));
        }

        Task<RoleId> IRoleStore.UpdateAsync(IUserInfo currentUser, RoleId roleId, RoleId newRoleId)
        {
            return Task.FromException<RoleId>(new PrincipalServiceException(HttpStatusCode.BadRequest, "Roles can not be updated via this api. The role must be updated via Active Directory."));
        }

        Task IRoleStore.AddRoleAsync(IUserInfo currentUser, RoleId roleId)
        {
            return Task.FromException(new PrincipalServiceException(HttpStatusCode.BadRequest, "Roles must be added via Active Directory."));
        }

        Task IRoleStore.DeleteAsync(IUserInfo currentUser, RoleId roleId)
        {
            return Task.FromException(new PrincipalServiceException(HttpStatusCode.BadRequest, "Roles can not be removed via this api. The role must be deleted from the Active Directory."));
        }

        Task IRoleStore.RemoveMemberAsync(IUserInfo currentUser, RoleId roleId, UserId userId)
        {
            return Task.FromException(new PrincipalServiceException(HttpStatusCode.BadRequest, "Roles members can not be removed via this api. The role members must be configured from the Active Directory."));
        }

        Task IRoleStore.AddMemberAsync(IUserInfo currentUser, RoleId roleId, UserId userId)
        {
            return Task.FromException(new PrincipalServiceException(HttpStatusCode.BadRequest, "Roles members can not be added via this api. The role members must be configured from the Active Directory."));
        }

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
    }
}
