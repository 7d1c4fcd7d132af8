/*
 * Restores a resource through a wrapped IRestoreOperation, records a RestoreItem activity with an
 * empty value, and queues the restored resource.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class RestoreWrapper : OperationWrapper, IRestoreOperation
{
    private readonly IRestoreOperation _instance;

    public RestoreWrapper(ILogger logger,
                         IActivityListener activityListener,
                         IRestoreOperation instance,
                         ActionQueue actionQue,
                         IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;

    }

    async Task<IResourceInfo> IRestoreOperation.RunAsync(IUserInfo? currentUser, ResourcePath resourcePath, string tempLocation)
    {
        // The returned resource info supplies the Id and Path, so no extra lookup is needed.
        IResourceInfo resourceInfo = await _instance.RunAsync(currentUser, resourcePath, tempLocation);
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.RestoreItem, DateTime.UtcNow, string.Empty);
        // The queue receives CreateEntry, not RestoreItem, so the restored item is queued the same
        // way PutNewWrapper queues a new document.
        ActionQue.Enqueue(UserAction.CreateEntry, resourceInfo);
        return resourceInfo;
    }
}
