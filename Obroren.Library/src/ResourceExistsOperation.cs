/*
 * Answers whether an entry, a container or a general resource path exists, with overloads that do
 * and do not take the current user. Each overload hands the path straight to the matching storage
 * call and returns the result unchanged. The ResourcePath overloads return an ExistResult value
 * rather than a bool.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;


public sealed class ResourceExistsOperation : ResourceOperation, IResourceExistsOperation
{
    private readonly IAuthorizationService _authorizationService;

    public ResourceExistsOperation(ILogger logger, IStorageService storage,
        IAuthorizationService authorizationService) : base(logger, storage)
    {
        _authorizationService = authorizationService;
    }

    async Task<bool> IResourceExistsOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        return await Storage.IsEntryExistsAsync(entryPath);
    }

    async Task<bool> IResourceExistsOperation.RunAsync(IUserInfo currentUser, ContainerPath containerPath)
    {
        return await Storage.IsCollectionExistsAsync(containerPath);
    }

    async Task<ExistResult> IResourceExistsOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        return await Storage.IsExistsAsync(resourcePath);
    }

    async Task<bool> IResourceExistsOperation.RunAsync(EntryPath entryPath)
    {
        return await Storage.IsEntryExistsAsync(entryPath);
    }

    async Task<bool> IResourceExistsOperation.RunAsync(ContainerPath containerPath)
    {
        return await Storage.IsCollectionExistsAsync(containerPath);
    }

    async Task<ExistResult> IResourceExistsOperation.RunAsync(ResourcePath resourcePath)
    {
        return await Storage.IsExistsAsync(resourcePath);
    }

    /// <summary>
    /// Chooses the storage query from the form of the path: a non-collection path is rebuilt as an
    /// EntryPath and a collection path as a ContainerPath, both from the same Value string.
    /// </summary>
    private Task<bool> IsExistAsync(ResourcePath resourcePath)
    {
        if (!resourcePath.IsCollectionPath)
        {
            return Storage.IsEntryExistsAsync(new EntryPath(resourcePath.Value));
        }
        return Storage.IsCollectionExistsAsync(new ContainerPath(resourcePath.Value));
    }
}
