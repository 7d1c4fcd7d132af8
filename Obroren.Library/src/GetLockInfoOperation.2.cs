/*
 * Finds the lock that applies to a resource: its own stored lock if there is one, otherwise the
 * nearest ancestor lock, which counts only when its depth is Infinity. All three typed entry
 * points feed one method. That method raises 404 for a missing resource and returns null when the
 * repository has no lock support.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Library.DataLayer.Functions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetLockInfoOperation:ResourceOperation, IGetLockInfoOperation
{
    private readonly IResourceExistsOperation _resourceExistsOperation;

    public GetLockInfoOperation(ILogger logger, IStorageService storage, IResourceExistsOperation resourceExistsOperation) :
        base(logger, storage)
    {
        _resourceExistsOperation = resourceExistsOperation;
    }

    Task<ILockInfo?> IGetLockInfoOperation.RunAsync(
        IUserInfo currentUser
        , ContainerPath containerPath
    )
        => GetLockInfoAsync(currentUser, containerPath);

    Task<ILockInfo?> IGetLockInfoOperation.RunAsync(
        IUserInfo currentUser
        , EntryPath entryPath
    )
        => GetLockInfoAsync(currentUser, entryPath);

    Task<ILockInfo?> IGetLockInfoOperation.RunAsync(
        IUserInfo currentUser
        , ResourcePath resourcePath
    )
    => GetLockInfoAsync(currentUser, resourcePath);

    private async Task<ILockInfo?> GetLockInfoAsync(
        IUserInfo? currentUser
        , ResourcePath resourcePath
    )
    {
        try
        {
            // Existence comes first, so a missing resource yields 404 even in a repository without
            // locking.
            if (await _resourceExistsOperation.RunAsync(currentUser, resourcePath) == ExistResult.DoesntExists)
            {
                throw new ObrorenException(
                    HttpStatusCode.NotFound
                    , Base.Properties.Resources.DocumentNotFound
                );
            }

            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Lock))
                return null;

            // LockInformation
            var result = await LockFunctions.ReadLockInfoAsync(Storage, resourcePath);

            // A lock on the resource itself is returned whatever its depth.
            if (result != null)
                return result;

            // Parent
            var parentPath = resourcePath.ParentPath();

            // A path with no parent has nothing above it to inherit a lock from.
            if (parentPath == null)
                return null;

            return await FindParentLockRecursivelyAsync(currentUser, parentPath);
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Non-Obroren failures are wrapped with the lock-information message, keeping the
            // original as InnerException.
            throw new Exception(Base.Properties.Resources.ErrorOccurredWhileGettingLockInformation, ex);
        }
    }

    private async Task<ILockInfo?> FindParentLockRecursivelyAsync(
        IUserInfo? currentUser
        , ContainerPath containerPath
    )
    {
        var result = await LockFunctions.ReadLockInfoAsync(Storage, containerPath);

        if (result == null)
        {
            var currentParentPath = containerPath.ParentPath();

            if (currentParentPath != null)
                return await FindParentLockRecursivelyAsync(currentUser, currentParentPath);

            return null;
        }

        // The walk stops at the first ancestor holding any lock. For a document in folder A inside
        // folder R, a depth-0 lock on A gives null even if R holds a depth-Infinity lock.
        return result.Depth == LockDepth.Infinity ? result : null;
    }
}
