/*
 * Forwards existence checks to a wrapped IResourceExistsOperation for entry, container and general
 * resource paths, each with and without a user. Entry and container checks return a bool, while
 * the general-path forms return an ExistResult. Results pass through untouched, with no activity
 * or queue entry.
 */
using System.Threading.Tasks;
using Obroren.Types;
using Obroren.Base;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public sealed class ResourceExistsWrapper : OperationWrapper, IResourceExistsOperation
{
    private readonly IResourceExistsOperation _instance;

    public ResourceExistsWrapper(ILogger logger, IActivityListener activityListener, IResourceExistsOperation instance, 
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) 
        : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    /// <summary>
    /// The three user-aware overloads await the wrapped call, while the three without a user return
    /// its task directly; in both cases the value the caller receives is the wrapped result.
    /// </summary>
    async Task<bool> IResourceExistsOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        return await _instance.RunAsync(currentUser, entryPath);
    }

    async Task<bool> IResourceExistsOperation.RunAsync(IUserInfo currentUser, ContainerPath containerPath)
    {
        return await _instance.RunAsync(currentUser, containerPath);
    }

    async Task<ExistResult> IResourceExistsOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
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

    Task<ExistResult> IResourceExistsOperation.RunAsync(ResourcePath resourcePath)
    {
        return _instance.RunAsync(resourcePath);
    }
}
