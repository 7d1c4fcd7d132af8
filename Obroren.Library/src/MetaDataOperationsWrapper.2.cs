/*
 * Wraps metadata operations so that setting or removing a named attribute writes an activity
 * record and queues a property action, while the three read methods pass straight through. Removal
 * runs the wrapped call first and then looks the resource up to get its Id and path; setting uses
 * the resource info that the wrapped call returns. In both cases the activity is written before
 * the action is queued.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class MetaDataOperationsWrapper : OperationWrapper, IMetaDataOperations
{
    private readonly IMetaDataOperations _instance;
    
    public MetaDataOperationsWrapper(ILogger logger, IActivityListener activityListener, IMetaDataOperations instance,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }

    public async Task RemoveMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName)
    {
        // Removal happens before the lookup, so the activity and the queue entry are written only
        // once the wrapped call has completed without throwing.
        await _instance.RemoveMetaAsync(currentUser, resourcePath, metaName);
        
        // activity
        IResourceInfo resourceInfo = (await GetResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
        // Only the attribute name is serialized, for example {"metaName":"x"}; the removed values
        // are not recorded.
        var act = new { metaName };
        string activityInfo = JsonConvert.SerializeObject(act);
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.DeleteAttribute, DateTime.UtcNow, activityInfo);
        
        // actionQue
        ActionQue.Enqueue(UserAction.PropertyRemoved, resourceInfo);
    }

    public async Task<IResourceInfo> SetMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName, 
        Dictionary<string, object> metaValues)
    {
        IResourceInfo resourceInfo = await _instance.SetMetaAsync(currentUser, resourcePath, metaName, metaValues);
        
        // activity
        var act = new { metaName, metaValues };
        // The details hold both the name and the whole value dictionary, so the serialized text
        // grows with the size of metaValues.
        string activityInfo = JsonConvert.SerializeObject(act);
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.SetAttributes, DateTime.UtcNow, activityInfo);
        
        // actionQue
        ActionQue.Enqueue(UserAction.PropertyModified, resourceInfo);
        
        return resourceInfo;
    }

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
