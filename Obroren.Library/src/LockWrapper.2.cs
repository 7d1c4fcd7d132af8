/*
 * Wraps a lock operation so that each successful lock is recorded as a Lock activity. The resource
 * is looked up first, then the wrapped operation takes the lock, and the returned lock info is
 * serialized to JSON as the activity details.
 */
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class LockWrapper : OperationWrapper, ILockOperation
{
    private readonly ILockOperation _instance;

    public LockWrapper(ILogger logger, IActivityListener activityListener, ILockOperation instance, ActionQueue actionQue,
        IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    async Task<ILockInfo> ILockOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        string? lockOwner, bool forCheckout, int timeOutInSecond, LockDepth depth, CancellationToken cancellationToken)
    {
        // check if resource exists
        IResourceInfo resourceInfo = (await GetResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
        // The lookup above runs before locking, so its Id is what the activity records; every lock
        // argument, including the cancellation token, passes through untouched.
        ILockInfo lockInfo = await _instance.RunAsync(currentUser, resourcePath, lockOwner, forCheckout, timeOutInSecond, depth, cancellationToken);
        
        // Activity
        string activityInfo = JsonConvert.SerializeObject(lockInfo);
        // The path logged is the caller's resourcePath, not the looked-up path, and no action is
        // queued for a lock.
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourcePath, UserAction.Lock, DateTime.UtcNow, activityInfo);
        
        return lockInfo;
    }
}
