/*
 * Moves containers and entries through a wrapped IMoveOperation, then looks up the moved resource
 * at its new path. It records a move activity holding the source and target paths, and queues a
 * removal for the old location plus an addition for the new one. The container overload also
 * pushes the target path onto a separate crawler queue; the entry overload does not.
 */
using Obroren.Common;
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

public sealed class MoveWrapper : OperationWrapper, IMoveOperation
{
    private readonly IMoveOperation _instance;
    /// <summary>
    /// String queue supplied by the caller; only the container move adds to it, one target path per
    /// move.
    /// </summary>
    private readonly Queue<string> _crawlerQue;

    public MoveWrapper(ILogger logger,
                       IActivityListener activityListener,
                       IMoveOperation instance,
                       ActionQueue actionQue,
                       IGetResourceInfoOperation getResourceOperation,
                       Queue<string> crawlerQue) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
        _crawlerQue = crawlerQue;
    }


    async Task<ContainerPath> IMoveOperation.RunAsync(IUserInfo currentUser, ContainerPath sourcePath, ContainerPath targetParentPath, string targetResourceName, bool overWrite, string tempLocation)
    {
        ContainerPath instanceResult = await _instance.RunAsync(currentUser, sourcePath, targetParentPath, targetResourceName, overWrite, tempLocation);

        // The lookup uses the path returned by the move, and it is the looked-up Path, not
        // instanceResult, that is logged, queued and returned.
        IResourceInfo targetResourceInfo = (await GetResourceOperation.InternalRunAsync(instanceResult)).ValueOrThrow();
        string activityValue = JsonConvert.SerializeObject(new
        {
            source = sourcePath.Value,
            target = targetResourceInfo.Path.Value
        });
        ActivityListener.WriteActivity(currentUser, targetResourceInfo.Id, targetResourceInfo.Path, UserAction.MoveContainer, DateTime.UtcNow, activityValue);

        // The source path no longer leads to the moved resource, so the removal is queued with a
        // ResourceInfo built from the source path alone. It is queued before the addition.
        ActionQue.Enqueue(UserAction.RemoveItem, new ResourceInfo(sourcePath));
        ActionQue.Enqueue(UserAction.AddContainer, targetResourceInfo);

        _crawlerQue.AddtoQueue(targetResourceInfo.Path.Value);

        // Returns the looked-up path cast to ContainerPath, not the value the wrapped move
        // returned.
        return (ContainerPath)targetResourceInfo.Path;
    }


    async Task<EntryPath> IMoveOperation.RunAsync(IUserInfo? currentUser, EntryPath sourcePath, ContainerPath targetParentPath, string targetResourceName, bool overWrite, string tempLocation)
    {
        EntryPath instanceResult = await _instance.RunAsync(currentUser, sourcePath, targetParentPath, targetResourceName, overWrite, tempLocation);

        IResourceInfo targetResourceInfo = (await GetResourceOperation.InternalRunAsync(instanceResult)).ValueOrThrow();
        string activityValue = JsonConvert.SerializeObject(new
        {
            source = sourcePath.Value,
            target = targetResourceInfo.Path.Value
        });
        ActivityListener.WriteActivity(currentUser, targetResourceInfo.Id, targetResourceInfo.Path, UserAction.MoveEntry, DateTime.UtcNow, activityValue);

        ActionQue.Enqueue(UserAction.RemoveItem, new ResourceInfo(sourcePath));
        // Moved entries are queued as CreateEntry rather than AddContainer, and their activity is
        // MoveEntry.
        ActionQue.Enqueue(UserAction.CreateEntry, targetResourceInfo);

        return (EntryPath)targetResourceInfo.Path;
    }
}
