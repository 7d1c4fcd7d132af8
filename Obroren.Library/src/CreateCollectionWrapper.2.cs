/*
 * Decorates collection creation: once the inner operation returns the new collection, a
 * CreateFolder activity with empty detail is written and a ResourceCreated notice is queued.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class CreateCollectionWrapper : OperationWrapper, ICreateCollectionOperation
{
    private readonly ICreateCollectionOperation _instance;

    public CreateCollectionWrapper(ILogger logger, IActivityListener activityListener,
        ICreateCollectionOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation)
        : base(logger,
            activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    async Task<IResourceInfo> ICreateCollectionOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath,
        string newCollectionName)
    {
        // If the inner call throws, no activity is written and nothing is queued, since both steps
        // need the returned resource's id and path.
        var resourceInfo = await _instance.RunAsync(currentUser, parentPath, newCollectionName);
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.CreateFolder,
            DateTime.UtcNow, string.Empty);
        ActionQue.Enqueue(UserAction.ResourceCreated, resourceInfo);
        return resourceInfo;
    }
}
