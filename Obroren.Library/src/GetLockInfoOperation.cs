/*
 * Finds the lock that applies to a resource: its own lock if it has one, otherwise an
 * infinite-depth lock held by an ancestor container. All three interface overloads route to one
 * method, which first requires the resource to exist and its repository to support locks. Locks
 * are read through LockFunctions on the shared storage. Errors other than ObrorenException are
 * wrapped with a lock-information message.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Library.DataLayer.Functions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetLockInfoOperation : ResourceOperation, IGetLockInfoOperation
{
    private readonly IResourceExistsOperation _resourceExistsOperation;
    
    public GetLockInfoOperation(ILogger logger, IStorageService storage, IResourceExistsOperation resourceExistsOperation) : base(logger, storage)
    {
        _resourceExistsOperation = resourceExistsOperation;
    }

    Task<ILockInfo?> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, ContainerPath containerPath)
    {
        return GetLockInfoAsync(currentUser, containerPath);
    }
    
    Task<ILockInfo?> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        return GetLockInfoAsync(currentUser, entryPath);
    }
    
    Task<ILockInfo?> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        return GetLockInfoAsync(currentUser, resourcePath);
    }

    
    private async Task<ILockInfo?> GetLockInfoAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        try
        {
            // check resource already exists
            if (await _resourceExistsOperation.RunAsync(currentUser, resourcePath) == ExistResult.None)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound);
            }

            // check repository feature
            // check feature support
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Lock) )
            {
                // Repositories without lock support report no lock rather than an error.
                return null;
            }

            var locInfo = await LockFunctions.ReadLockInfoAsync(this.Storage, currentUser, resourcePath);
            if (locInfo is not null)
            {
                // The resource's own lock counts whatever its depth.
                return locInfo;
            }

            if (resourcePath.ParentPath() is not { } parentPath)
            {
                return null;
            }

            return await FindParentLockRecursivelyAsync(currentUser, parentPath);
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception(Resources.ErrorOccurredWhileGettingLockInformation, ex);
        }
    }
   
    /// <summary>
    /// Walks up to the nearest ancestor holding any lock and returns that lock only when its depth
    /// is Infinity. The nearest lock ends the search, so with an infinite lock on /a and a
    /// shallower one on /a/b, a query from /a/b/c finds the /a/b lock and returns null.
    /// </summary>
    private async Task<ILockInfo?> FindParentLockRecursivelyAsync(IUserInfo currentUser, ContainerPath containerPath)
    {
        var lockInfo = await LockFunctions.ReadLockInfoAsync(this.Storage, currentUser, containerPath);
        if (lockInfo is null && containerPath.ParentPath() is { } parentPath)
        {
            return await FindParentLockRecursivelyAsync(currentUser, parentPath);
        }

        return lockInfo is null || lockInfo.Depth != LockDepth.Infinity ? null : lockInfo;
    }
}
