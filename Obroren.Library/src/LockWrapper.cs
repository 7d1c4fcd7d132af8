/*
 * Locks a resource through a wrapped ILockOperation and records the lock as a user activity whose
 * value is the lock result serialized to JSON. Unlike the writing wrappers, it queues nothing on
 * ActionQue.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.Functional;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class LockWrapper : OperationWrapper, ILockOperation
{
    private readonly ILockOperation _instance;

    public LockWrapper(ILogger logger,
                       IActivityListener activityListener,
                       ILockOperation instance,
                       ActionQueue actionQue,
                       IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    async Task<ILockInfo> ILockOperation.RunAsync(IUserInfo? currentUser, ResourcePath resourcePath, string lockOwner, bool forCheckout, int timeOutInSecond, LockDepth depth, CancellationToken cancellationToken)
    {
        // The resource is looked up before locking, so if ValueOrThrow throws here the lock is
        // never attempted and no activity is written.
        IResourceInfo resourceInfo = (await GetResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        ILockInfo instanceResult = await _instance.RunAsync(currentUser, resourcePath, lockOwner, forCheckout, timeOutInSecond, depth, cancellationToken);
        string activityValue = JsonConvert.SerializeObject(instanceResult);
        // The activity carries the caller's resourcePath rather than the path held in
        // resourceInfo.
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourcePath, UserAction.LockItem, DateTime.UtcNow, activityValue);
        return instanceResult;
    }
}
