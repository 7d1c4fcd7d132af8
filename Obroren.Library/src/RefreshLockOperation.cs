/*
 * Extends the expiry of an existing lock that the caller holds on a resource. A chain of checks
 * runs first, each throwing on failure: repository lock support, the WriteContent right, presence
 * of a lock, the same user, the same token and a lock rooted at this exact path. Only after all of
 * them pass is a new lock record written, carrying over the old lock's depth and checkout flag.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading.Tasks;
using FN = Obroren.Library.DataLayer.Functions.LockFunctions;

namespace Obroren.Library.DataLayer.Operations;


public sealed class RefreshLockOperation : ResourceOperation, IRefreshLockOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IReadAccessControlList _readAccessControlList;

    public RefreshLockOperation(ILogger logger, IStorageService storage,
        IAuthorizationService authorizationService,
        IGetLockInfoOperation getLockInfoOperation,
        IReadAccessControlList readAccessControlList) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _getLockInfoOperation = getLockInfoOperation;
        _readAccessControlList = readAccessControlList;
    }

    Task IRefreshLockOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        string lockOwner,
        int timeOutInSecond,
        string lockToken)
    {
        return RefreshLockAsync(currentUser, resourcePath, lockOwner, timeOutInSecond, lockToken);
    }

    private async Task RefreshLockAsync(IUserInfo currentUser, ResourcePath resourcePath, string lockOwner,
        int timeOutInSecond,
        string lockToken)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Lock))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.ResourceCannotBeLocked,
                Obroren.Base.Properties.Resources.ResourceCannotbeLocked);
        }

        // The right is checked before any lock lookup, so a user without WriteContent gets
        // Forbidden even for an unlocked resource.
        var hasAccessToLock = await _authorizationService.HasRightAsync(currentUser,
            resourcePath,
            GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync,
            UserAction.WriteContent);
        if (!hasAccessToLock)
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Obroren.Base.Properties.Resources.AccessForbiddenForLockUnlockResource);
        }

        var existingLock = await _getLockInfoOperation.RunAsync(currentUser, resourcePath);

        // A refresh never creates a lock; with no current lock the call fails with
        // ResourceNotLocked.
        if (existingLock == null)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.ResourceNotLocked,
                Obroren.Base.Properties.Resources.ResourceNotLocked);
        }

        //check locked by someone else?
        if (!currentUser.IsNameEquals(existingLock.UserName))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.LockedBySomeoneElse,
                Obroren.Base.Properties.Resources.LockedBySomeoneElse);
        }

        //if the lock token doesn't match
        if (existingLock.Locktoken != lockToken)
        {
            // The comparison is exact, case-sensitive string equality, so the supplied token must
            // match the stored one character for character.
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.LockTokenNotmatched,
                Obroren.Base.Properties.Resources.LockTokenNotMatched);
        }
        //must refresh on the same level
        if (!existingLock.Lockroot.Equals(resourcePath))
        {
            // A lock inherited from an ancestor has a different Lockroot, so it can only be
            // refreshed through that ancestor's path.
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.ParentLevelLockApplied,
                Obroren.Base.Properties.Resources.ParentLevelLockAppliedRefreshLockOperationFailed);
        }

        // A null or empty owner falls back to the caller's user id.
        if (string.IsNullOrEmpty(lockOwner))
        {
            lockOwner = currentUser.UserId();
        }

        // The expiry counts from now, not from the old expiry: a timeout of 600 gives now plus ten
        // minutes, and a timeout of zero gives the current instant. The token kept is the
        // caller's, which has already been shown to equal the stored one.
        ILockInfo lockInfo = new LockInfo
        {
            LockeduntilUTC = DateTime.UtcNow.AddSeconds(timeOutInSecond),
            UserName = currentUser.UserId(),
            LockOwner = lockOwner,
            Depth = existingLock.Depth,
            Locktoken = lockToken,
            ForCheckOut = existingLock.ForCheckOut
        };

        // Writes the rebuilt record for the resource path; the cast is needed because SetLockAsync
        // takes the concrete LockInfo.
        await FN.SetLockAsync(currentUser, Storage, resourcePath, (LockInfo)lockInfo, true);
    }
}
