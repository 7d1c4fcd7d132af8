/*
 * Wraps refreshing an existing lock so that each refresh is recorded as a RefreshLock activity
 * with empty details.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class RefreshLockWrapper : OperationWrapper, IRefreshLockOperation
{
    private readonly IRefreshLockOperation _instance;

    public RefreshLockWrapper(ILogger logger, IActivityListener activityListener, IRefreshLockOperation instance,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }

    async Task IRefreshLockOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        string lockOwner, int timeOutInSecond, string lockToken)
    {
        // Unlike locking, the refresh runs before the lookup, so the lookup happens only once the
        // wrapped refresh has completed.
        await _instance.RunAsync(currentUser, resourcePath, lockOwner, timeOutInSecond, lockToken);
         
        // The looked-up Id is recorded together with the caller's resourcePath; the lock token,
        // owner and timeout are not logged, and no action is queued.
        IResourceInfo resourceInfo = (await GetResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
        
        // activity
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourcePath, UserAction.RefreshLock, DateTime.UtcNow, string.Empty);
    }
}
