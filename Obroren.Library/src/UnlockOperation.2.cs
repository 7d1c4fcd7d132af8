/*
 * Releases a lock on a resource. The public entry validates in a fixed order, failing with 412 at
 * each step: repository lock support, an existing lock, the caller being the lock holder or an
 * administrator, a matching token, and the lock being rooted at this path. It then deletes
 * workspace copies, recursing through the sub-resources of a collection. Only after that does it
 * remove the lock property and return the re-read resource.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations;

public sealed class UnlockOperation : ResourceOperation, IUnlockOperation
{
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;
    private readonly ISecurity _securityService;

    public UnlockOperation(ILogger logger, IStorageService storage, IGetLockInfoOperation getLockInfoOperation,
        IGetResourceOperation getResourceOperation, IGetSubResourcesOperation getSubResourcesOperation,
        ISecurity securityService)
        : base(logger, storage)
    {
        _getLockInfoOperation = getLockInfoOperation;
        _getResourceOperation = getResourceOperation;
        _getSubResourcesOperation = getSubResourcesOperation;
        _securityService = securityService;
    }

    async Task<IResourceInfo> IUnlockOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        string lockToken, CancellationToken cancellationToken)
    {
        try
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Lock))
            {
                var errorMessage = Properties.Resources.ResourceTypeCannotBeUnLocked;
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.NotSupported, errorMessage);
            }

            var lockInfo = await _getLockInfoOperation.RunAsync(currentUser, resourcePath);

            if (lockInfo is null)
            {
                var errorMessage = Properties.Resources.ResourceNotLocked;
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceIsNotLocked,
                    errorMessage);
            }

            // The holder check runs before the token check, so a non-holder without an
            // administrative role is refused without learning whether the token was right.
            if (!currentUser.IsNameEquals(lockInfo.UserName) && !_securityService.HasAdministrativeRole(currentUser))
            {
                var errorMessage = Properties.Resources.LockedBySomeoneElse;
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceIsLockedBySomeoneElse,
                    errorMessage);
            }

            if (lockInfo.Locktoken != lockToken)
            {
                var errorMessage = Properties.Resources.LockTokenNotMatched;
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.LockTokenNotMatched,
                    errorMessage);
            }

            // A lock whose root is a different path is refused here, so it can only be released by
            // calling with its root path.
            if (!lockInfo.Lockroot.Equals(resourcePath))
            {
                var errorMessage = Properties.Resources.ParentLevelLockAppliedRefreshLockOperationFailed;
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.ParentLevelLockAppliedRefreshLockOperationFailed, errorMessage);
            }
            // Workspace copies are removed before the lock property, so if removal fails the
            // resource stays locked.
            await RemoveWorkspaceCopyAsync(currentUser, resourcePath, cancellationToken);
            await Storage.RemovePropertyAsync(resourcePath, PropertyNames.Lock);

            return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Non-Obroren failures are wrapped with the original kept as the inner exception.
            throw new Exception(Properties.Resources.DocumentUnlockError, ex);
        }
    }
    
    /// <summary>
    /// A collection path is walked through its sub-resources; any other path is treated as an
    /// entry, and its workspace copy is deleted. Each call wraps failures in a new Exception, and
    /// recursion passes through this method at every level. A failure deep in a tree therefore
    /// arrives nested once per level, then once more inside the outer DocumentUnlockError wrapper.
    /// </summary>
    private async Task RemoveWorkspaceCopyAsync(IUserInfo currentUser, ResourcePath resourcePath,
        CancellationToken cancellationToken)
    {
        try
        {
           if(resourcePath.IsCollectionPath)
           {
               // Returning here means no workspace copy is deleted for the collection path itself,
               // only for its descendants.
               await RecursiveRunAsync(currentUser, new ContainerPath(resourcePath.Value), cancellationToken);
               return;
           }
           await Storage.DeleteWorkspaceCopyAsync(new EntryPath(resourcePath.Value));
        }
        catch (Exception ex)
        {
            throw new Exception(Properties.Resources.DeleteWorkspaceCopyError, ex);
        }
    }
    
    private async Task RecursiveRunAsync(IUserInfo currentUser, ContainerPath containerPath,
        CancellationToken cancellationToken)
    {
        // Sub-resources are handled one at a time as the async stream yields them, and the
        // cancellation token is passed to the stream.
        await foreach (var subResourcePath in _getSubResourcesOperation.GetSubResourcesAsync(currentUser,
                           containerPath, cancellationToken))
        {
            await RemoveWorkspaceCopyAsync(currentUser, subResourcePath, cancellationToken);
        }
    }
}
