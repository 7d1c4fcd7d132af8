/*
 * Decorates both copy overloads. The inner copy runs, a CopyFile activity is written against the
 * source path with the new copy's path as JSON detail, and change notices are queued for the
 * created resource. The two overloads follow the same order and differ only in which notices they
 * queue.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class CopyWrapper : OperationWrapper, ICopyOperation
{
    private readonly ICopyOperation instance;

    public CopyWrapper(ILogger logger, IActivityListener activityListener,
        ICopyOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger,
        activityListener, actionQue, getResourceOperation)
    {
        this.instance = instance;
    }

    async Task<IResourceInfo> ICopyOperation.RunAsync(IUserInfo currentUser, EntryPath sourcePath,
        ContainerPath targetPath, string targetResourceName, CopyOptions copyOptions, string tempLocation)
    {
        var resourceInfo =  await instance.RunAsync(currentUser, sourcePath, targetPath, targetResourceName, copyOptions, tempLocation);
        // Serializes as {"Path": ...}, because an anonymous-type member takes the name of the
        // property it is built from.
        var activityDetail = JsonConvert.SerializeObject(new { resourceInfo.Path });
        // The activity is keyed by the new copy's id but records the source path.
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, sourcePath,
            UserAction.CopyFile, DateTime.UtcNow, activityDetail);
        ActionQue.Enqueue(UserAction.ResourceCreated, resourceInfo);
        ActionQue.Enqueue(UserAction.AddNewContent, resourceInfo);
        return resourceInfo;
    }

    async Task<IResourceInfo> ICopyOperation.RunAsync(IUserInfo currentUser, ContainerPath sourcePath,
        ContainerPath targetPath, string targetResourceName, CopyOptions copyOptions, string tempLocation)
    {
        var resourceInfo =  await instance.RunAsync(currentUser, sourcePath, targetPath, targetResourceName, copyOptions, tempLocation);
        var activityDetail = JsonConvert.SerializeObject(new { resourceInfo.Path });
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, sourcePath,
            UserAction.CopyFile, DateTime.UtcNow, activityDetail);
        // Unlike the entry overload, a container copy queues only ResourceCreated, not
        // AddNewContent.
        ActionQue.Enqueue(UserAction.ResourceCreated, resourceInfo);
        return resourceInfo;
    }
}
