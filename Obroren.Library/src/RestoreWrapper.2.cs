using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class RestoreWrapper : OperationWrapper, IRestoreOperation
{
    private readonly IRestoreOperation _instance;

    public RestoreWrapper(ILogger logger, IActivityListener activityListener, IRestoreOperation instance, 
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }
    
    async Task<IResourceInfo> IRestoreOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string? tempLocation)
    {
        // If the restore throws, nothing is recorded or queued.
        IResourceInfo resourceInfo = await _instance.RunAsync(currentUser, resourcePath, tempLocation);
        
        // Activities
        
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.Restore, DateTime.UtcNow, string.Empty);
        
        // actionQue
        
        ActionQue.Enqueue(UserAction.ResourceCreated, resourceInfo);
        
        // The activity is logged as Restore with empty details, but the restored resource is
        // queued as ResourceCreated, the same action used for added documents.
        return resourceInfo;
    }
}
