/*
 * Creates or renews a lock on a resource and returns the lock record that was stored.
 * SetLockInfoAsync runs its checks in order: repository lock support, the cut-off check, the right
 * chosen by GetRequiredUserActionForLockAsync, a lock held by another user, and for collections a
 * recursive scan of sub-resources. Only when all of these pass and the request is not cancelled is
 * a LockInfo built and written through LockFunctions.SetLockAsync. A user who already holds the
 * lock keeps its token, so a repeated call refreshes the expiry.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations;

public sealed class LockOperation : ResourceOperation, ILockOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IGetOwnerOperation _getOwnerOperation;
    private readonly ICutOffOperations _cutOffOperations;

    public LockOperation(
        ILogger logger, 
        IStorageService storage,
        IAuthorizationService authorizationService, 
        IGetLockInfoOperation getLockInfoOperation,
        IGetSubResourcesOperation getSubResourcesOperation,
        IReadAccessControlList readAccessControlList,
        IGetResourceOperation getResourceOperation,
        IGetOwnerOperation getOwnerOperation,
        ICutOffOperations cutOffOperations) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _getLockInfoOperation = getLockInfoOperation;
        _getSubResourcesOperation = getSubResourcesOperation;
        _readAccessControlList = readAccessControlList;
        _getResourceOperation = getResourceOperation;
        _getOwnerOperation = getOwnerOperation;
        _cutOffOperations = cutOffOperations;
    }

    Task<ILockInfo> ILockOperation.RunAsync(
        IUserInfo currentUser,
        ResourcePath resourcePath,
        string lockOwner, bool forCheckout, int timeOutInSecond,
        LockDepth depth, CancellationToken cancellationToken)
    {
        return SetLockInfoAsync(currentUser, resourcePath,
            lockOwner, forCheckout, timeOutInSecond, depth, cancellationToken);
    }

    /// <summary>
    /// Picks which right the lock needs, and collections always need Lock. A file needs
    /// ReplaceContent instead only when it is empty, was created less than a minute ago and belongs
    /// to the current user. For example, a zero-byte file the user created 30 seconds earlier needs
    /// ReplaceContent. A 40-second-old file owned by someone else needs Lock.
    /// </summary>
    private async Task<UserAction> GetRequiredUserActionForLockAsync(
        IUserInfo currentUser,
        ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath)
        {
            return UserAction.Lock;
        }

        // The resource lookup returns a result that is matched. The success branch computes the
        // action, and the failure branch rethrows its exception to the caller.
        return await (await _getResourceOperation.RunAsync(currentUser, resourcePath))
            .Match(
                async info =>
                {
                    if (info.ContentLength == 0)
                    {
                        // Age is compared in seconds. A file 59 seconds old passes, while one 60
                        // seconds old falls through to Lock.
                        if ((DateTime.Now - info.CreationDate).TotalSeconds < TimeSpan
                                .FromMinutes(1).TotalSeconds)
                        {
                            var userId = await _getOwnerOperation.RunAsync(currentUser, resourcePath);
                            if (currentUser.IsNameEquals(userId))
                            {
                                return UserAction.ReplaceContent;
                            }
                        }
                    }

                    return UserAction.Lock;
                },
                ex => throw ex);
    }

   private async Task<ILockInfo> SetLockInfoAsync(
        IUserInfo currentUser,
        ResourcePath resourcePath,
        string lockOwner, bool forCheckout, int timeOutInSecond,
        LockDepth depth, CancellationToken cancellationToken)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Lock))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.FeatureNotSupported, Properties.Resources.ResourceCannotbeLocked);
        }

        // This is awaited before the rights lookup, so anything it raises comes ahead of a 403.
        await _cutOffOperations.CheckForCutOffAsync(resourcePath, DateTime.Now);

        var requiredRights = await GetRequiredUserActionForLockAsync(currentUser, resourcePath);

        if (!await _authorizationService.HasRightAsync(
                currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync,
                requiredRights))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Properties.Resources.AccessForbiddenForLockUnlockResource);
        }

        // An existing lock held by the same user is let through so it can be renewed. A lock held
        // by anyone else stops the call with 412 ResourceAlreadyLocked.
        var currentlockInfo = await _getLockInfoOperation.RunAsync(currentUser, resourcePath);

        if (currentlockInfo != null && !currentUser.IsNameEquals(currentlockInfo.UserName))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.ResourceAlreadyLocked, Properties.Resources.ResourceAlreadyLocked);
        }

        if (resourcePath.IsCollectionPath)
        {
            // Walks the collection's descendants so that a new collection lock never covers an
            // item someone else has locked.
            await CheckSubItemsForNewLockAsync(currentUser, resourcePath, cancellationToken);
        }

        // Checked after the possibly long sub-item walk, so a cancelled request writes no lock.
        if (cancellationToken.IsCancellationRequested)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        // A null or empty owner label defaults to the caller's user id. UserName is set to the
        // caller in every case.
        if (string.IsNullOrEmpty(lockOwner))
        {
            lockOwner = currentUser.UserId();
        }

        // A renewal keeps the holder's existing token. Only a resource with no current lock gets a
        // new GUID.
        var lockToken = currentlockInfo == null ? Guid.NewGuid().ToString() : currentlockInfo.Locktoken;

        // Expiry is an absolute UTC time: a timeout of 600 seconds gives a time ten minutes after
        // now. Lockroot records the path the lock was requested on.
        ILockInfo lockInfo = new LockInfo
        {
            LockeduntilUTC = DateTime.UtcNow.AddSeconds(timeOutInSecond),
            LockOwner = lockOwner,
            UserName = currentUser.UserId(),
            Depth = depth,
            Locktoken = lockToken,
            ForCheckOut = forCheckout,
            Lockroot = resourcePath
        };

        await Library.DataLayer.Functions.
            LockFunctions.SetLockAsync(
            currentUser, Storage,
            resourcePath, (LockInfo)lockInfo, true);

        return lockInfo;
    }

    /// <summary>
    /// Checks a path depth-first and, for collections, every sub-resource listed for the user,
    /// reading locks straight from storage. The first item locked by another user throws 412
    /// ResourceLockedByOther. Locks held by the caller are ignored.
    /// </summary>
    private async Task CheckSubItemsForNewLockAsync(
        IUserInfo currentUser,
        ResourcePath resourcePath,
        CancellationToken cancellationToken)
    {
        var lockInfo = await Library.DataLayer.Functions.
            LockFunctions.ReadLockInfoAsync(Storage, resourcePath);

        if (lockInfo != null && !currentUser.IsNameEquals(lockInfo.UserName))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.ResourceLockedByOther, Properties.Resources.ResourceLockedBySomeoneElse);
        }

        if (resourcePath.IsCollectionPath)
        {
            var subResources = _getSubResourcesOperation.GetSubResourcesAsync(
                currentUser,
                new ContainerPath(resourcePath.Value), cancellationToken);

            await foreach (var subResource in subResources)
            {
                await CheckSubItemsForNewLockAsync(
                    currentUser,
                    subResource, cancellationToken);
            }
        }
    }
}
