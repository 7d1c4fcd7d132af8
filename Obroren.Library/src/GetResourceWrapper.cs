/*
 * Puts the resource-info operation behind the shared wrapper base and passes every
 * IGetResourceInfoOperation call unchanged to the wrapped instance. It records no activity and
 * queues nothing. The constructor takes two IGetResourceInfoOperation arguments: instance receives
 * the forwarded calls, while getResourceOperation only goes to the base for the lookups that other
 * wrappers make.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.Functional;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetResourceWrapper : OperationWrapper, IGetResourceInfoOperation
{
    /// <summary>
    /// Target of all seven forwarded members; it is held apart from the base class's
    /// GetResourceOperation, which may be a different object.
    /// </summary>
    private readonly IGetResourceInfoOperation _instance;

    public GetResourceWrapper(ILogger logger,
                              IActivityListener activityListener,
                              IGetResourceInfoOperation instance,
                              ActionQueue actionQue,
                              IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    /// <summary>
    /// These members are explicit interface implementations, so callers reach them only through an
    /// IGetResourceInfoOperation reference, not through a GetResourceWrapper variable.
    /// </summary>
    Task<Result<IResourceInfo>> IGetResourceInfoOperation.InternalRunAsync(EntryPath resourcePath) => _instance.InternalRunAsync(resourcePath);

    Task<Result<IResourceInfo>> IGetResourceInfoOperation.InternalRunAsync(ContainerPath containerPath) => _instance.InternalRunAsync(containerPath);

    Task<Result<IResourceInfo>> IGetResourceInfoOperation.InternalRunAsync(ResourcePath resourcePath) => _instance.InternalRunAsync(resourcePath);

    Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunAsync(IUserInfo? currentUser, ResourcePath resourcePath) => _instance.RunAsync(currentUser, resourcePath);

    Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunAsync(IUserInfo? currentUser, EntryPath resourcePath) => _instance.RunAsync(currentUser, resourcePath);

    Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunAsync(IUserInfo? currentUser, ContainerPath containerPath) => _instance.RunAsync(currentUser, containerPath);

    Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunForDownloadInfoAsync(IUserInfo? currentUser, EntryPath entryPath) => _instance.RunForDownloadInfoAsync(currentUser, entryPath);
}
