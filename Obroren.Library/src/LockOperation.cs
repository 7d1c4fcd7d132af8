/*
 * Creates or renews a lock on a resource and returns its details. RunAsync checks, in order:
 * repository lock support, the cut-off check at the current local time, the privilege needed to
 * lock, a lock held by another user, and, for a collection, locks on every descendant. Only then
 * does it build the lock, reusing the caller's existing token or making a new one, and store it
 * through LockFunctions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Library.DataLayer.Functions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class LockOperation : ResourceOperation, ILockOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IGetLockInfoOperation _getLockInfoOperation;
        private readonly IGetSubResourcesOperation _getSubResourcesOperation;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceInfoOperation _getResourceOperation;
        private readonly IGetOwnerOperation _getOwnerOperation;
        private readonly ICutOffOperations _cutOffOperations;

        public LockOperation
        (
            ILogger logger
            , IStorageService storage
            , IAuthorizationService authorizationService
            , IGetLockInfoOperation getLockInfoOperation
            , IGetSubResourcesOperation getSubResourcesOperation
            , IReadAccessControlList readAccessControlList
            , IGetResourceInfoOperation getResourceOperation
            , IGetOwnerOperation getOwnerOperation
            , ICutOffOperations cutOffOperations
        ) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _getLockInfoOperation = getLockInfoOperation;
            _getSubResourcesOperation = getSubResourcesOperation;
            _readAccessControlList = readAccessControlList;
            _getResourceOperation = getResourceOperation;
            _getOwnerOperation = getOwnerOperation;
            _cutOffOperations = cutOffOperations;
        }

        public async Task<ILockInfo> RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string lockOwner, bool forCheckout, int timeOutInSecond, LockDepth depth, CancellationToken cancellationToken)
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Lock))
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.ResourceCannotbeLocked);

            await _cutOffOperations.CheckForCutOffAsync(resourcePath, DateTime.Now);

            // The privilege is chosen before the authorization check because a fresh empty file
            // needs a different one from other resources.
            var requiredPrivilege = await GetRequiredPrivilegeForLockAsync(currentUser, resourcePath);

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, requiredPrivilege))
                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForLockUnlockResource);

            var currentlockInfo = await _getLockInfoOperation.RunAsync(currentUser, resourcePath);

            // A lock held by the same user is not an error: the call falls through and renews that
            // lock, keeping its token below.
            if (currentlockInfo != null && !currentUser.IsNameEquals(currentlockInfo.UserName))
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceIsAlreadyLocked, Properties.Resources.ResourceAlreadyLocked);

            if (resourcePath.IsCollectionPath)
            {
                // A descendant locked by another user aborts the whole lock.
                await CheckSubItemsForNewLockAsync(currentUser, resourcePath, cancellationToken);
            }

            // Cancellation is checked after the subtree walk and before anything is written, so a
            // cancelled request stores no lock.
            cancellationToken.ThrowIfCancellationRequested();

            if (string.IsNullOrEmpty(lockOwner))
                lockOwner = (string)currentUser.UserId();

            // A renewal by the same user keeps the same token as before; a new lock gets a fresh
            // GUID string.
            var locktoken = currentlockInfo == null ? Guid.NewGuid().ToString() : currentlockInfo.Locktoken;

            // The deadline is in UTC and counted from now. For example, timeOutInSecond = 300
            // gives a lock that expires five minutes after this call; zero or a negative value
            // gives a deadline at or before now.
            var deadline = DateTime.UtcNow.AddSeconds(timeOutInSecond);

            ILockInfo lockInfo = new LockInfo()
            {
                LockeduntilUTC = deadline,
                LockOwner = lockOwner,
                UserName = currentUser.UserId(),
                Depth = depth,
                Locktoken = locktoken,
                ForCheckOut = forCheckout,
                Lockroot = resourcePath
            };

            await LockFunctions.SetLockAsync(currentUser, Storage, resourcePath, (LockInfo)lockInfo);

            return lockInfo;
        }

        /// <summary>
        /// Collections always need Lock. For an entry, resource info is fetched. An entry with zero
        /// length, created less than 60 seconds ago by the local clock, and owned by the caller
        /// needs only LockZeroLengthFile. For example, an empty file created 30 s ago gives
        /// LockZeroLengthFile, and the same file at 90 s gives Lock. A failed info lookup rethrows
        /// its exception.
        /// </summary>
        private async Task<IPrivilege> GetRequiredPrivilegeForLockAsync(IUserInfo currentUser, ResourcePath resourcePath)
        {
            if (resourcePath.IsCollectionPath)
                return Privileges.Lock;

            return await (await _getResourceOperation.RunAsync(currentUser, resourcePath)).Match<IResourceInfo, Task<IPrivilege>>
            (
                async info =>
                {
                    if (info.ContentLength == 0 && (DateTime.Now - info.CreationDate).TotalSeconds < 60 && currentUser.IsNameEquals(await _getOwnerOperation.RunAsync(currentUser, resourcePath)))
                        return Privileges.LockZeroLengthFile;

                    return Privileges.Lock;
                }
                , ex => { throw ex; }
            );
        }

        /// <summary>
        /// Reads the lock at this path and fails when another user holds it. For a collection it
        /// then recurses into each sub-resource, so the whole subtree is walked depth-first. Locks
        /// held by the caller anywhere below are accepted.
        /// </summary>
        private async Task CheckSubItemsForNewLockAsync(IUserInfo currentUser, ResourcePath resourcePath, CancellationToken cancellationToken)
        {
            var lockInfo = await LockFunctions.ReadLockInfoAsync(Storage, currentUser, resourcePath);

            if (lockInfo != null && !currentUser.IsNameEquals(lockInfo.UserName))
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.SomeResourceIsLockedBySomeoneElse, Properties.Resources.ResourceLockedBySomeoneElse);

            if (resourcePath.IsCollectionPath)
            {
                await foreach (var subResourcePath in _getSubResourcesOperation.GetSubResourcesAsync(currentUser, new ContainerPath(resourcePath.Value), cancellationToken))
                {
                    await CheckSubItemsForNewLockAsync(currentUser, subResourcePath, cancellationToken);
                }
            }
        }
    }
}
