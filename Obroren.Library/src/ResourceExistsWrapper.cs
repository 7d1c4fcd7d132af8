/*
 * Forwards existence checks to a wrapped IResourceExistsOperation with no activity or queue side
 * effects. Six overloads cover entry, container and generic resource paths, each with and without
 * a user. Entry and container paths give a bool; the generic path gives an ExistResult.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class ResourceExistsWrapper : OperationWrapper, IResourceExistsOperation
{
    private readonly IResourceExistsOperation _instance;

    public ResourceExistsWrapper(ILogger logger,
                     IActivityListener activityListener,
                     IResourceExistsOperation instance,
                     ActionQueue actionQue,
                     IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)

    {
        _instance = instance;
    }

    /// <summary>
    /// The three overloads taking a user await the wrapped call; the three without one return the
    /// wrapped task directly, so a synchronous throw there reaches the caller at call time.
    /// </summary>
    async Task<bool> IResourceExistsOperation.RunAsync(IUserInfo? currentUser, EntryPath entryPath)
    {
        return await _instance.RunAsync(currentUser, entryPath);
    }

    async Task<bool> IResourceExistsOperation.RunAsync(IUserInfo? currentUser, ContainerPath containerPath)
    {
        return await _instance.RunAsync(currentUser, containerPath);
    }

    async Task<ExistResult> IResourceExistsOperation.RunAsync(IUserInfo? currentUser, ResourcePath resourcePath)
    {
        return await _instance.RunAsync(currentUser, resourcePath);
    }

    Task<bool> IResourceExistsOperation.RunAsync(EntryPath entryPath)
    {
        return _instance.RunAsync(entryPath);
    }

    Task<bool> IResourceExistsOperation.RunAsync(ContainerPath containerPath)
    {
        return _instance.RunAsync(containerPath);
    }

    /// <summary>
    /// Generic paths return an ExistResult rather than a bool, passed back unchanged.
    /// </summary>
    Task<ExistResult> IResourceExistsOperation.RunAsync(ResourcePath resourcePath)
    {
        return _instance.RunAsync(resourcePath);
    }
}
