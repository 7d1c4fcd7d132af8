/*
 * Forwards every IGetResourceOperation overload unchanged to a wrapped instance, adding no
 * activity record, queue entry or logging. The three overloads without a user and the three with
 * one each pass their path straight through, so results and failures come from the wrapped
 * instance alone.
 */
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetResourceWrapper : OperationWrapper, IGetResourceOperation
{
    private readonly IGetResourceOperation _instance;

    /// <summary>
    /// Two IGetResourceOperation arguments arrive here: instance receives the forwarded calls,
    /// while getResourceOperation goes only to the base class, where the other wrappers use it for
    /// lookups after their own work.
    /// </summary>
    public GetResourceWrapper(ILogger logger, IActivityListener activityListener, IGetResourceOperation instance,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }

    Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(EntryPath resourcePath)
    {
        return _instance.RunAsync(resourcePath);
    }

    Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(ContainerPath containerPath)
    {
        return _instance.RunAsync(containerPath);
    }

    Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(ResourcePath resourcePath)
    {
        return _instance.RunAsync(resourcePath);
    }

    async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(IUserInfo currentUser,
        ResourcePath resourcePath)
    {
        return await _instance.RunAsync(currentUser, resourcePath);
    }

    async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(IUserInfo currentUser,
        EntryPath  resourcePath)
    {
        return await _instance.RunAsync(currentUser, resourcePath);
    }

    async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(IUserInfo currentUser,
        ContainerPath containerPath)
    {
        return await _instance.RunAsync(currentUser, containerPath);
    }
}
