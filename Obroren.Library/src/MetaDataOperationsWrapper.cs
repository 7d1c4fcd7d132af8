/*
 * Wraps the metadata operations. Set and remove go to the wrapped instance first, then record a
 * user activity and queue an action with the affected resource. The three reads are forwarded with
 * no side effects. The activity value is a small JSON object naming the metadata and, for updates,
 * its values.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.Functional;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class MetaDataOperationsWrapper : OperationWrapper, IMetaDataOperations
{
    private readonly IMetaDataOperations _instance;

    public MetaDataOperationsWrapper(ILogger logger,
                                     IActivityListener activityListener,
                                     IMetaDataOperations instance,
                                     ActionQueue actionQue,
                                     IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    public async Task RemoveMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName)
    {
        // Removal runs before the lookup because RemoveMetaAsync returns nothing that identifies
        // the resource. If the lookup then throws, the metadata is already removed, but no
        // activity or queue entry follows.
        await _instance.RemoveMetaAsync(currentUser, resourcePath, metaName);
        IResourceInfo resourceInfo = (await GetResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        // The anonymous object declares the single property metaName, while SetMetaAsync declares
        // MetaName and value.
        string activityValue = JsonConvert.SerializeObject(new
        {
            metaName
        });
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.RemoveMetadata, DateTime.UtcNow, activityValue);
        ActionQue.Enqueue(UserAction.RemoveMetadata, resourceInfo);
    }

    public async Task<IResourceInfo> SetMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues)
    {
        // No separate lookup is needed here, because the returned resource info supplies the Id
        // and Path for the activity and the queued action.
        IResourceInfo instanceResult = await _instance.SetMetaAsync(currentUser, resourcePath, metaName, metaValues);
        string activityValue = JsonConvert.SerializeObject(new
        {
            MetaName = metaName,
            value = metaValues
        });
        ActivityListener.WriteActivity(currentUser, instanceResult.Id, instanceResult.Path, UserAction.UpdateMetadata, DateTime.UtcNow, activityValue);
        ActionQue.Enqueue(UserAction.UpdateMetadata, instanceResult);
        return instanceResult;
    }

    /// <summary>
    /// Both GetAllAsync overloads, with and without a user, and GetMetaAsync return the wrapped
    /// task directly without awaiting, and they write no activity.
    /// </summary>
    Task<Dictionary<string, Dictionary<string, object>>> IMetaDataOperations.GetAllAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        return _instance.GetAllAsync(currentUser, resourcePath);
    }

    Task<Dictionary<string, Dictionary<string, object>>> IMetaDataOperations.GetAllAsync(ResourcePath resourcePath)
    {
        return _instance.GetAllAsync(resourcePath);
    }

    public Task<Dictionary<string, object>> GetMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName)
    {
        return _instance.GetMetaAsync(currentUser, resourcePath, metaName);
    }
}
