/*
 * Refreshes an existing lock through a wrapped IRefreshLockOperation and records a RefreshLock
 * activity with an empty value; nothing is queued on ActionQue.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.Functional;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class RefreshLockWrapper : OperationWrapper, IRefreshLockOperation
{
    private readonly IRefreshLockOperation _instance;
    public RefreshLockWrapper(ILogger logger, IActivityListener activityListener, IRefreshLockOperation instance, ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    async Task IRefreshLockOperation.RunAsync(IUserInfo? currentUser, ResourcePath resourcePath, string lockOwner, int timeOutInSecond, string lockToken)
    {
        // The refresh runs before the lookup, so if ValueOrThrow throws, the lock is already
        // refreshed but no activity is written.
        await _instance.RunAsync(currentUser, resourcePath, lockOwner, timeOutInSecond, lockToken);
        IResourceInfo resourceInfo = (await GetResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        // As in LockWrapper, the activity uses the caller's resourcePath, not resourceInfo.Path.
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourcePath, UserAction.RefreshLock, DateTime.UtcNow, string.Empty);
    }
}
