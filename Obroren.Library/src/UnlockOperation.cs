/*
 * Releases a lock on a resource and removes the workspace copies tied to it. RunAsync validates in
 * a fixed order before changing anything: repository support, lock present, right to unlock, token
 * match, and a lock rooted at this path. RemoveWorkspaceCopyAsync and RecursiveRunAsync call each
 * other to walk a collection: collections are enumerated, and each entry has its workspace copy
 * deleted. Only after that is the Lock property removed and the resource info read back.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Resources = Obroren.Base.Properties.Resources;
namespace Obroren.Library.DataLayer.Operations;

public sealed class UnlockOperation : ResourceOperation, IUnlockOperation
{
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IGetResourceInfoOperation _getResourceOperation;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public UnlockOperation(ILogger logger, IStorageService storage, IGetLockInfoOperation getLockInfoOperation,
        IGetResourceInfoOperation getResourceOperation, IGetSubResourcesOperation getSubResourcesOperation,
        IReadAccessControlList readAccessControlList, IAuthorizationService authorizationService)
        : base(logger, storage)
    {
        _getLockInfoOperation = getLockInfoOperation;
        _getResourceOperation = getResourceOperation;
        _getSubResourcesOperation = getSubResourcesOperation;
        _readAccessControlList = readAccessControlList;
        _authorizationService = authorizationService;

    }

    async Task<IResourceInfo> IUnlockOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string lockToken, CancellationToken cancellationToken)
    {
        try
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.AllowResourceLock))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.AppCondition_NotSupported,
                    Resources.ResourceTypeCannotBeUnLocked);

            ILockInfo? lockInfo = await _getLockInfoOperation.RunAsync(currentUser, resourcePath);
            // A missing lock answers 412 here, whereas the un-checkout path answers 403 for the
            // same case.
            if (lockInfo == null)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceNotLockedError, Resources.ResourceNotLocked);

            // The lock holder skips the privilege check; any other user needs the UnLock privilege
            // on the resource.
            if (!currentUser.IsNameEquals(lockInfo.UserName))
            {
                if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
                    _readAccessControlList.ReadResourceAclAsync, Privileges.UnLock))
                    throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForLockUnlockResource);
            }

            // Even a user with the right must present the exact stored token; a mismatch answers
            // 412 with LockTokenMismatchError.
            if (lockInfo.Locktoken != lockToken)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.LockTokenMismatchError, Resources.LockTokenNotMatched);

            // A lock inherited from a parent cannot be removed here. If /a/ holds the lock and the
            // request names /a/b.txt, the lock root /a/ differs from the path and the call fails
            // with ParentLevelLockedError.
            if (!lockInfo.Lockroot.Equals(resourcePath))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ParentLevelLockedError, Resources.ParentLevelLockAppliedRefreshLockOperationFailed);

            // Workspace copies are removed before the Lock property, so if their removal throws,
            // the lock stays in place.
            await RemoveWorkspaceCopyAsync(currentUser, resourcePath, cancellationToken);
            await Storage.RemovePropertyAsync(resourcePath, PropertyNames.Lock);

            return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Unexpected failures are wrapped in a plain Exception, not an ObrorenException, with
            // the original kept as the inner exception.
            throw new Exception(Resources.DocumentUnlockError, ex);
        }
    }

    /// <summary>
    /// Deletes the workspace copy of a single entry, or for a collection visits each sub-resource
    /// the enumeration returns; any failure is rethrown as an Exception carrying
    /// DeleteWorkspaceCopyError.
    /// </summary>
    private async Task RemoveWorkspaceCopyAsync(IUserInfo currentUser, ResourcePath resourcePath, CancellationToken cancellationToken)
    {
        try
        {
            // The collection flag decides the path type, and the same string value is rewrapped as
            // either a ContainerPath or an EntryPath.
            if (resourcePath.IsCollectionPath)
                await RecursiveRunAsync(currentUser, new ContainerPath(resourcePath.Value), cancellationToken);
            else
                await Storage.DeleteWorkspaceCopyAsync(new EntryPath(resourcePath.Value));
        }
        catch (Exception ex)
        {
            // In nested collections each level wraps the failure again, so a deep failure arrives
            // as a chain of inner exceptions.
            throw new Exception(Resources.DeleteWorkspaceCopyError, ex);
        }
    }

    /// <summary>
    /// Walks the sub-resources one at a time, awaiting each removal before asking for the next, and
    /// reaches deeper collections through RemoveWorkspaceCopyAsync.
    /// </summary>
    private async Task RecursiveRunAsync(IUserInfo currentUser, ContainerPath containerPath, CancellationToken cancellationToken)
    {
        // The cancellation token reaches only the sub-resource enumeration; the storage calls in
        // this class are not given it.
        IAsyncEnumerator<ResourcePath> enumerator = _getSubResourcesOperation.GetSubResourcesAsync(currentUser, containerPath, cancellationToken).GetAsyncEnumerator();
        try
        {
            while (await enumerator.MoveNextAsync())
            {
                var resourcePath = enumerator.Current;
                await RemoveWorkspaceCopyAsync(currentUser, resourcePath, cancellationToken);
            }
        }
        finally
        {
            // The enumerator is disposed even when a removal throws, before the exception leaves
            // this method.
            if (enumerator != null)
              await enumerator.DisposeAsync();
        }
    }
}
