/*
 * Fetches resource info from storage as a Result and can gate it behind an access check. Public
 * entry points send container and entry paths to matching overloads. User-facing variants pass a
 * lambda that checks List rights, or ReadContent rights for download info. Internal variants pass
 * null and skip authorization. Each GetResourceAsync first calls GetDocumentStoreItemAsync, which
 * fails with NotFound when the stored kind disagrees with the path kind. SelectAsync then applies
 * the access rules to the fetched info.
 */
using Obroren.Storage.Abstractions;
using Microsoft.Extensions.Logging;
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Constants= Obroren.Base.Constants;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetResourceInfoOperation : ResourceOperation, IGetResourceInfoOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetTitleOperation _getTitleOperation;

    public GetResourceInfoOperation(
        ILogger logger,
        IStorageService storage,
        IAuthorizationService authorizationService,
        IGetTitleOperation getTitleOperation,
        IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _getTitleOperation = getTitleOperation;
        _readAccessControlList = readAccessControlList;
    }

    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        // Collection paths are cast to ContainerPath and all others to EntryPath, so the kind
        // check in GetDocumentStoreItemAsync matches how the path was written.
        if (resourcePath.IsCollectionPath)
        {
            return await GetResourceAsync((ContainerPath)resourcePath, async u => await _authorizationService.HasRightAsync(currentUser, u, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.List));
        }

        return await GetResourceAsync((EntryPath)resourcePath, async u => await _authorizationService.HasRightAsync(currentUser, u, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.List));
    }

    /// <summary>
    /// Download info accepts only entry paths and requires ReadContent rather than List.
    /// </summary>
    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunForDownloadInfoAsync(IUserInfo currentUser, EntryPath resourcePath)
    {
        return await GetResourceAsync(resourcePath, async p => await _authorizationService.HasRightAsync(currentUser, p, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.ReadContent));
    }

    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunAsync(IUserInfo currentUser, EntryPath resourcePath)
    {
        return await GetResourceAsync(resourcePath, async p => await _authorizationService.HasRightAsync(currentUser, p, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.List));
    }

    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.RunAsync(IUserInfo currentUser, ContainerPath containerPath)
    {
        // This lambda returns the HasRightAsync task directly instead of awaiting it inside, which
        // has the same effect.
        return await GetResourceAsync(containerPath, resourcePath => _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.List));
    }

    /// <summary>
    /// Internal variants supply no authorization callback, so any resource that storage finds is
    /// returned without a rights check.
    /// </summary>
    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.InternalRunAsync(EntryPath resourcePath)
    {
        return await GetResourceAsync(resourcePath, null);
    }

    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.InternalRunAsync(ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath)
        {
            return await GetResourceAsync((ContainerPath)resourcePath, null);
        }

        return await GetResourceAsync((EntryPath)resourcePath, null);
    }

    async Task<Result<IResourceInfo>> IGetResourceInfoOperation.InternalRunAsync(ContainerPath containerPath)
    {
        return await GetResourceAsync(containerPath, null);
    }

    /// <summary>
    /// The access rules run in a fixed order: read-granted roots pass first, then a missing
    /// callback passes, and finally the callback's verdict decides.
    /// </summary>
    private async Task<Result<IResourceInfo>> GetResourceAsync(EntryPath resourcePath, Func<ResourcePath, Task<bool>>? authorizationJobAsync)
    {
        return await GetDocumentStoreItemAsync(resourcePath)
            .SelectAsync(
                async resourceInfo =>
                {
                    // Here the root comes from the requested path, whereas the container overload
                    // takes it from the stored resource's path.
                    if (resourcePath.GetRoot().IsRootPath(Constants.ReadGrantedPaths))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    if (authorizationJobAsync is null)
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    // The callback receives the path reported by storage, not the path that was
                    // requested.
                    if (await authorizationJobAsync(resourceInfo.Path))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    // A denied check becomes a failed Result carrying Forbidden; it is returned,
                    // not thrown as GetOwnerOperation does.
                    return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForListingResource));
                }
            );
    }

    private async Task<Result<IResourceInfo>> GetResourceAsync(ContainerPath resourcePath, Func<ResourcePath, Task<bool>>? authorizationJob)
    {
        return await GetDocumentStoreItemAsync(resourcePath)
            .SelectAsync(
                async resourceInfo =>
                {
                    var containerPath = resourceInfo.Path.GetRoot();
                    // Both the top-level root and the read-granted roots skip the callback, so
                    // they stay readable even when a check is supplied.
                    if (containerPath.IsRootPath() || containerPath.IsRootPath(Constants.ReadGrantedPaths))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    if (authorizationJob != null)
                    {
                        if (await authorizationJob(resourceInfo.Path))
                        {
                            return Result<IResourceInfo>.Ok(resourceInfo);
                        }

                        return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForListingResource));
                    }

                    // This is reached only when no callback was given, as in the internal
                    // variants.
                    return Result<IResourceInfo>.Ok(resourceInfo);
                }
            );
    }

    /// <summary>
    /// A path written as a container must resolve to a collection; a plain entry at that location
    /// is reported as NotFound.
    /// </summary>
    private async Task<Result<IResourceInfo>> GetDocumentStoreItemAsync(ContainerPath containerPath)
    {
        return (await Storage.GetResourceInfoAsync(containerPath))
            .Match(
                resourceInfo => resourceInfo.IsCollection
                                    ? Result<IResourceInfo>.Ok(resourceInfo)
                                    : Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.NotFound, Resources.EntryTypeResourcesCannotEndWithSlash)),
                ex => Result<IResourceInfo>.Fail(ex)
            );
    }

    /// <summary>
    /// This mirrors the container rule: an entry path that resolves to a collection fails with
    /// NotFound.
    /// </summary>
    private async Task<Result<IResourceInfo>> GetDocumentStoreItemAsync(EntryPath entryPath)
    {
        return (await Storage.GetResourceInfoAsync(entryPath))
            .Match(
                resourceInfo => resourceInfo.IsCollection is false
                                    ? Result<IResourceInfo>.Ok(resourceInfo)
                                    : Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.NotFound, Resources.CollectionTypeResourceMustEndWithSlash)),
                ex => Result<IResourceInfo>.Fail(ex)
            );
    }
}
