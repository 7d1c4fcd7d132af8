/*
 * Wraps the creation of a new document, from either an in-memory byte array or a temporary file
 * path. Both overloads run the wrapped create, record a New activity whose details are the
 * description and version comment, and queue ResourceCreated followed by AddNewContent for the
 * returned resource. No separate lookup is made; the Id and path come from the resource info the
 * wrapped call returns.
 */
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class PutNewWrapper : OperationWrapper, IPutNewOperation
{
    private readonly IPutNewOperation _instance;
    
    public PutNewWrapper(ILogger logger, IActivityListener activityListener, IPutNewOperation instance,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }

    async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, byte[] fileContent, 
        string documentName, bool overWrite, string desc, string versionComment)
    {
        // The file content, document name and overwrite flag are left out of the activity details;
        // only desc and versionComment are serialized.
        IResourceInfo resourceInfo = await _instance.RunAsync(currentUser, parentPath, fileContent, documentName, overWrite, desc, versionComment);
        
        // activity
        var act = new { desc, versionComment };
        string activityInfo = JsonConvert.SerializeObject(act);
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.New, DateTime.UtcNow, activityInfo);
        
        // action
        ActionQue.Enqueue(UserAction.ResourceCreated, resourceInfo);
        ActionQue.Enqueue(UserAction.AddNewContent, resourceInfo);
        
        return resourceInfo;
    }

    async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, string tempFilefullPath, 
        string documentName, bool overWrite, string desc, string versionComment)
    {
        // The post-processing here is identical to the byte-array overload; only the source of the
        // content differs.
        IResourceInfo resourceInfo = await _instance.RunAsync(currentUser, parentPath, tempFilefullPath, documentName, overWrite, desc, versionComment);
        // activity
        var act = new { desc, versionComment };
        string activityInfo = JsonConvert.SerializeObject(act);
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.New, DateTime.UtcNow, activityInfo);
        
        // action
        ActionQue.Enqueue(UserAction.ResourceCreated, resourceInfo);
        ActionQue.Enqueue(UserAction.AddNewContent, resourceInfo);
        
        return resourceInfo;
    }
}
