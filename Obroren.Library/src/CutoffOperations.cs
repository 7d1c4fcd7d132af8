/*
 * Reads, checks, sets and removes a cutoff property on stored resources. A resource without its
 * own cutoff inherits the first one found by walking up its ancestor containers. The starting
 * resource is read either with or without an authorization check, but the ancestor walk always
 * reads without one. Setting a cutoff first checks the resource and, for collections, every
 * sub-resource depth-first, and refuses if it finds a lock. Removal refuses when a cutoff is set
 * on any upper level.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public class CutoffOperations : PropertyOperations, ICutOffOperations
{
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;

    public CutoffOperations(ILogger logger, IStorageService storage, IGetSubResourcesOperation getSubResourcesOperation, IGetResourceInfoOperation getResourceOperation, IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList, IGetLockInfoOperation getLockInfoOperation) : base(logger, storage, getResourceOperation, authorizationService, readAccessControlList)
    {
        _getSubResourcesOperation = getSubResourcesOperation;
        _getLockInfoOperation = getLockInfoOperation;
    }

    public async Task<CutOffProperty?> GetCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        // Only the resource's own property is read with the caller's rights checked; if it has
        // none, the walk up from the parent skips authorization.
        var prop = await this.GetPropertyAsync(currentUser, resourcePath, new CutOffPropertyDef());

        var cutoff = Obroren.Base.CutOffProperty.Deserilize(prop);

        if (cutoff is not null)
        {
            return cutoff;
        }

        // A resource with no parent has no place to inherit a cutoff from, so null is returned.
        if (resourcePath.ParentPath() is not { } parentPath)
        {
            return null;
        }

        return await FindParentCutOffRecursivelyAsync(parentPath);
    }

    /// <summary>
    /// Same lookup as GetCutOffAsync but with no rights check at any level; the cutoff check and
    /// the removal rely on this form.
    /// </summary>
    public async Task<CutOffProperty?> GetCutOffWithoutAuthorizationAsync(ResourcePath resourcePath)
    {
        var prop = await this.GetPropertyWithoutAuthorizationAsync(resourcePath, new CutOffPropertyDef());

        var cutoff = Obroren.Base.CutOffProperty.Deserilize(prop);

        if (cutoff is not null)
        {
            return cutoff;
        }

        if (resourcePath.ParentPath() is not { } parentPath)
        {
            return null;
        }

        return await FindParentCutOffRecursivelyAsync(parentPath);
    }

    /// <summary>
    /// Throws PreconditionFailed when the effective cutoff, own or inherited, is strictly earlier
    /// than cutOffDate. For a cutoff on day 10, a date of day 12 throws, while day 10 or day 8
    /// passes. A resource with no cutoff anywhere always passes.
    /// </summary>
    public async Task CheckForCutOffAsync(ResourcePath resourcePath, DateTime cutOffDate)
    {
        var p = await this.GetCutOffWithoutAuthorizationAsync(resourcePath);

        if (p is not null && p.CutOffDate < cutOffDate)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.CutoffApplied, Resources.CutoffApplied);
        }

    }
    

    public async Task<IResourceInfo> SetCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath, CutOffProperty propertyValue, System.Threading.CancellationToken cancellationToken)
    {
        // Runs before the write so that a lock on the resource or any descendant blocks the cutoff
        // with Conflict. An infinite-depth lock inherited from an ancestor also blocks it, as
        // GetLockInfoOperation resolves it.
        await this.CheckForLockRecursivelyAsync(currentUser, resourcePath, cancellationToken);

        // The lock walk returns quietly on cancellation, so this check is what turns a cancelled
        // walk into a ProcessCancelled error instead of writing the property after an incomplete
        // check.
        if (cancellationToken.IsCancellationRequested)
        {
            throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.ProcessCancelled, Resources.ProcessCancelled);
        }

        return await this.SetPropertyAsync(currentUser, resourcePath, new CutOffPropertyDef(), propertyValue);
    }

    public async Task<IResourceInfo> RemoveCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath, System.Threading.CancellationToken cancellationToken)
    {
        // The effective cutoff includes inherited ones, so null here means nothing applies and the
        // resource info is returned without any write.
        var cutOffProperty = await this.GetCutOffWithoutAuthorizationAsync(resourcePath);
        if (cutOffProperty is null)
        {
            return (await this.GetResourceInfoOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        }

        // Any ancestor carrying the property blocks removal, which also covers the case where the
        // cutoff found above was only inherited.
        if (resourcePath.ParentPath() is { } parentPath)
        {
            var cutOffFromParent = await this.FindParentCutOffRecursivelyAsync(parentPath);
            if (cutOffFromParent is not null)
            {
                throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.CutOffCannotBeRemovedAppliedFromUpperLevel, Resources.CutOffCannotBeRemovedAppliedFromUpperLevel);
            }
        }

        if (cancellationToken.IsCancellationRequested)
        {
            throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.ProcessCancelled, Resources.ProcessCancelled);
        }

        return await this.RemovePropertyAsync(currentUser, resourcePath, new CutOffPropertyDef());
    }

    /// <summary>
    /// Checks the resource, then recurses into each sub-resource of a collection, depth-first. It
    /// throws Conflict with the path of the first locked resource found, and stops without error
    /// once cancellation is requested.
    /// </summary>
    private async Task CheckForLockRecursivelyAsync(IUserInfo currentUser, ResourcePath resourcePath, System.Threading.CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        if (await _getLockInfoOperation.RunAsync(currentUser, resourcePath) is not null)
        {
            throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.LockedResourcesCannotBeCutOff, Resources.LockedResourcesCannotBeCutOff)
            {
                ResourcePath = resourcePath
            };
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        if (resourcePath.IsCollectionPath)
        {
            await foreach (var containerPath in this._getSubResourcesOperation.GetSubResourcesAsync(currentUser, new ContainerPath(resourcePath.Value), cancellationToken))
            {
                await this.CheckForLockRecursivelyAsync(currentUser, containerPath, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Stops at the first container whose raw property is not null and returns its deserialized
    /// value, even if that comes out null. Reaching a container with no parent returns null.
    /// </summary>
    private async Task<CutOffProperty?> FindParentCutOffRecursivelyAsync(ContainerPath containerPath)
    {
        var readPropAsync = await this.GetPropertyWithoutAuthorizationAsync(containerPath, new CutOffPropertyDef());

        if (readPropAsync is not null)
        {
            return Obroren.Base.CutOffProperty.Deserilize(readPropAsync);
        }

        if (containerPath.ParentPath() is { } parentPath)
        {
            return await FindParentCutOffRecursivelyAsync(parentPath);
        }

        return null;
    }
}
