/*
 * Wraps move operations for containers and entries. Each overload runs the wrapped move, looks up
 * the resource at the returned target path, and writes a move activity against the target's Id. It
 * then queues a ResourceMoved action for the old path, followed by an action for the new one. The
 * caller gets back the looked-up path, not the path the wrapped move returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Obroren.Functional;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class MoveWrapper : OperationWrapper, IMoveOperation
{
    private readonly IMoveOperation _instance;
    /// <summary>
    /// Target paths of moved containers are added here for the crawler; entry moves add nothing.
    /// </summary>
    private readonly Queue<string> _crawlerQue;

    public MoveWrapper(ILogger logger, IActivityListener activityListener, IMoveOperation instance, ActionQueue actionQue,
        IGetResourceOperation getResourceOperation, Queue<string> crawlerQue) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
        _crawlerQue = crawlerQue;
    }

    async Task<ContainerPath> IMoveOperation.RunAsync(IUserInfo currentUser, 
        ContainerPath sourcePath, ContainerPath targetParentPath, string targetResourceName, bool overWrite,
        string? tempLocation)
    {
        ContainerPath targetPath =
            await _instance.RunAsync(currentUser, sourcePath, targetParentPath, targetResourceName, overWrite, tempLocation);
        // This lookup supplies the Id and the path that the activity, both queue entries, the
        // crawler queue and the return value all use.
        IResourceInfo targetInfo = (await GetResourceOperation.RunAsync(targetPath)).ValueOrThrow();
        
        // activity
        
        var act = new { source = sourcePath.Value, target = targetInfo.Path.Value };
        string activityInfo = JsonConvert.SerializeObject(act);
        ActivityListener.WriteActivity(currentUser, targetInfo.Id, targetInfo.Path, UserAction.MoveContainer, DateTime.UtcNow, activityInfo);
        
        // action
        ActionQue.Enqueue(UserAction.ResourceMoved, new ResourceInfo(sourcePath));
        // This follows the ResourceMoved for the old path. That entry is built from the path alone,
        // since nothing exists there any more. A folder move queues its target as ResourceModified.
        ActionQue.Enqueue(UserAction.ResourceModified, targetInfo);
        
        // crawler
        _crawlerQue.AddtoQueue(targetInfo.Path.Value);
        
        // The value returned is the looked-up path cast to ContainerPath, not targetPath itself.
        return (ContainerPath)targetInfo.Path; 
    }

    async Task<EntryPath> IMoveOperation.RunAsync(IUserInfo currentUser, 
        EntryPath sourcePath, ContainerPath targetParentPath, string targetResourceName, bool overWrite,
        string? tempLocation)
    {
        EntryPath targetPath =
            await _instance.RunAsync(currentUser, sourcePath, targetParentPath, targetResourceName, overWrite, tempLocation);
        // This follows the same sequence as the container overload, except that the activity is
        // logged as MoveEntry.
        IResourceInfo targetInfo = (await GetResourceOperation.RunAsync(targetPath)).ValueOrThrow();
        
        // activity
        
        var act = new { source = sourcePath.Value, target = targetInfo.Path.Value };
        string activityInfo = JsonConvert.SerializeObject(act);
        ActivityListener.WriteActivity(currentUser, targetInfo.Id, targetInfo.Path, UserAction.MoveEntry, DateTime.UtcNow, activityInfo);
        
        // action
        ActionQue.Enqueue(UserAction.ResourceMoved, new ResourceInfo(sourcePath));
        // Unlike a folder move, a moved entry is queued as ResourceCreated, and nothing goes to the crawler
        // queue.
        ActionQue.Enqueue(UserAction.ResourceCreated, targetInfo);
        
        return (EntryPath)targetInfo.Path;
    }
}
