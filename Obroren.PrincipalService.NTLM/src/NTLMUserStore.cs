namespace Obroren.PrincipalService.NTLM;

using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading;

using Obroren.PrincipalService.Abstractions;
using Obroren.Types;

using Microsoft.Extensions.Options;

using static Obroren.PrincipalService.Abstractions.Constants;

using DirectoryEntry = System.DirectoryServices.DirectoryEntry;

/// <summary>
/// Windows-only store that signs in and reads users against either the domain or the local machine,
/// chosen by UserManagementAuthority. Every write or password operation is refused with Forbidden.
/// </summary>
[SupportedOSPlatform("windows")]
public class NTLMUserStore : IUserStore
{
    private readonly        string                    _domainName     = string.Empty;
    private readonly        string                    _machineName    = string.Empty;
    private readonly        IActionAuthorization      _actionAuthorization;
    private readonly        NtlmPrincipalServiceOptions              _ntlmPrincipalServiceOptions;

    public static ContainerPath RootPath => new("/users/");

    public NTLMUserStore(IOptions<PrincipalServiceConfiguration> config, IActionAuthorization actionAuthorization)
    {
        _machineName       = Environment.MachineName;
        // A null or empty configured domain name falls back to the domain reported by
        // NTLMHelper.GetNTDomainName().
        _domainName        = string.IsNullOrEmpty(config.Value.NtlmPrincipalServiceOptions.DomainName) ? NTLMHelper.GetNTDomainName() : config.Value.NtlmPrincipalServiceOptions.DomainName;
        _ntlmPrincipalServiceOptions = config.Value.NtlmPrincipalServiceOptions;
        _actionAuthorization = actionAuthorization;
    }

    Task<IUserInfo> IUserStore.CreateUserAsync(IUserInfo currentUser, UserId userId, Dictionary<string, string> claims)
    {
        // Refusals come back as faulted tasks rather than being thrown, so callers only see them
        // when they await.
        return Task.FromException<IUserInfo>(new PrincipalServiceException(HttpStatusCode.Forbidden, "Users can only be created using Active Directory."));
    }

    Task<IUserInfo> IUserStore.GetUserAsync(IUserInfo currentUser, UserId userId, bool withRoles)
    {
        // currentUser plays no part here, so this behaves exactly like the overload without it.
        return ((IUserStore)this).GetUserAsync(userId, withRoles);
    }

    Task<IUserInfo> IUserStore.GetUserAsync(UserId userId, bool withRoles)
    {
        // The directory lookup runs synchronously. Any failure is returned unchanged as a faulted
        // task instead of being thrown from this call.
        try
        {
            var userInfo = _ntlmPrincipalServiceOptions.UserManagementAuthority == UserManagementAuthority.Domain ? NTLMHelper.GetUserPrincipalFromDomain(userId, _domainName, withRoles) : NTLMHelper.GetUserPrincipalFromMachine(userId, withRoles);

            return Task.FromResult(userInfo);
        }
        catch (Exception ex)
        {
            return Task.FromException<IUserInfo>(ex);
        }
    }

    Task<bool> IUserStore.ExistsAsync(UserId userId)
    {
        try
        {
            return _ntlmPrincipalServiceOptions.UserManagementAuthority == UserManagementAuthority.Domain ? Task.FromResult(NTLMHelper.IsUserExistsFromDomain(userId, _domainName)) : Task.FromResult(NTLMHelper.IsUserExistsFromMachine(userId, _machineName));
        }
        catch (Exception ex)
        {
            // Unlike GetUserAsync, failures here are rewrapped as InternalServerError carrying the
            // full exception text.
            return Task.FromException<bool>(new PrincipalServiceException(HttpStatusCode.InternalServerError, ex.ToString()));
        }
    }

    bool IUserStore.IsInRole(IUserInfo user, RoleId roleId)
    {
        return IsInRole(user, roleId);
    }

    async IAsyncEnumerable<IUserInfo> IUserStore.GetUsersAsync(IUserInfo currentUser, bool withRoles, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The iterator body, including the ListUsers authorization check in GetUsers, only runs on
        // the first MoveNextAsync. The user filter applies only in Domain mode.
        IEnumerable<IUserInfo> users = GetUsers(currentUser, _ntlmPrincipalServiceOptions.UserFilter, withRoles);

        // Cancellation is checked once before any user is yielded.
        cancellationToken.ThrowIfCancellationRequested();

        await foreach (IUserInfo user in users.ToAsyncEnumerable().WithCancellation(cancellationToken))
        {
            yield return user;
        }
    }

    Task<Dictionary<string, Dictionary<string, string>>> IUserStore.GetUserMetaAsync(UserId userId)
    {
        // No metadata is kept for directory users, so this is always an empty dictionary.
        return Task.FromResult(new Dictionary<string, Dictionary<string, string>>());
    }

    private bool IsUserAuthenticated(ClaimsPrincipal user)
    {
        return user?.Identity?.IsAuthenticated ?? false;
    }

    private IEnumerable<IUserInfo> GetUsers(IUserInfo currentUser, string userFilter, bool withRoles)
    {
        _actionAuthorization.CheckRoleForAction(PrincipalServiceAction.ListUsers, currentUser);
        return _ntlmPrincipalServiceOptions.UserManagementAuthority == UserManagementAuthority.Domain ? NTLMHelper.GetUsersFromDomain(_domainName, userFilter, withRoles) : NTLMHelper.GetUsersFromMachine(_machineName, withRoles);
    }

    Task IUserStore.LogCurrentUserActionAsync(IUserInfo currentUser, string action, DateTime utcDate, object value)
    {
        // User actions are not recorded by this store.
        return Task.CompletedTask;
    }

    async Task<IUserInfo> IUserStore.LogonAsync(UserId userId, string password)
    {
        // Built-in pseudo-users can never sign in. They are rejected before any directory call.
        if (userId.Equals(BuiltInUser.All) || userId.Equals(BuiltInUser.Owner) || userId.Equals(BuiltInUser.Auhenticated))
        {
            throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.ReservedUserIdViolation, Resources.OnlyUsersAcceptPasswordProperty);
        }

        switch (_ntlmPrincipalServiceOptions.UserManagementAuthority)
        {
            case UserManagementAuthority.Domain:
                {
                    if( NTLMHelper.AuthenticateUserByDomain(_domainName, userId.ToString(), password))
                    {
                        // After the credentials check succeeds, the full user with roles is
                        // loaded. A failure in that lookup reaches the caller rather than being
                        // reported as Unauthorized.
                        return await ((IUserStore)this).GetUserAsync(userId, true);
                    }
                    break;
                }
            case UserManagementAuthority.LocalMachine:
                if( NTLMHelper.AuthenticateUserByMachine(_machineName, userId.ToString(), password))
                {
                    // Machine sign-in builds the user without looking up the account, so it
                    // carries no roles and no claims.
                    return new UserInfo(userId, true, new List<RoleId>(), new Dictionary<string, string>());
                }
                break;
            default:
                // An unknown authority value raises a plain Exception, not a
                // PrincipalServiceException.
                throw new Exception("Unhandled UserManagementAuthority");
        }


        // Wrong credentials in either mode end here.
        throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.LogonDenied);
    }

    Task IUserStore.SendResetPasswordCodeAsync(UserId userId)
    {
        return Task.FromException(new PrincipalServiceException(HttpStatusCode.Forbidden, "Resetting password must be done on Active Directory."));
    }

    Task IUserStore.SetPasswordOfUserAsync(IUserInfo currentUser, UserId userId, string newPassword)
    {
        return Task.FromException(new PrincipalServiceException(HttpStatusCode.Forbidden, "Setting password must be done on Active Directory."));
    }

    Task IUserStore.ChangePasswordAsync(IUserInfo currentUser, string oldPassword, string newPassword)
    {
        return Task.FromException(new PrincipalServiceException(HttpStatusCode.Forbidden, "Changing password must be done on Active Directory."));
    }

    Task IUserStore.SetPasswordUsingReferenceAsync(UserId userId, string passwordResetCode, string newPassword)
    {
        return Task.FromException(new PrincipalServiceException(HttpStatusCode.Forbidden, "Setting password must be done on Active Directory."));
    }

    Task<string> IUserStore.GetStoredPasswordAsync(UserId userId)
    {
        return Task.FromException<string>(new PrincipalServiceException(HttpStatusCode.Forbidden, "No password stored internally."));
    }

    Task IUserStore.SetUserClaimsAsync(IUserInfo currentUser, UserId userid, Dictionary<string, string> userClaims)
    {
        return Task.FromException(new PrincipalServiceException(HttpStatusCode.Forbidden, "Setting users properties must be done on Active Directory."));
    }

    Task IUserStore.DeleteAsync(IUserInfo currentUser, UserId userId)
    {
        return Task.FromException(new PrincipalServiceException(HttpStatusCode.Forbidden, "Removing the user from the application must be done on Active Directory."));
    }

    private bool IsInRole(IUserInfo user, string roleName)
    {
        return user.IsInRole(roleName);
    }
}
