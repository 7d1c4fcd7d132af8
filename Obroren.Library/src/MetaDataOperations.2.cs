/*
 * Reads, sets and removes metadata on resources, with each path passing a repository feature check
 * and an authorization check before storage is touched. Metadata is a map from meta name to a map
 * of values. Read paths fall back when the repository lacks ReadMetaData, returning null or an
 * empty map, while write paths throw 412. A failed read check reports 401 with
 * AuthenticationRequired to guests and 403 to other users.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations;

public sealed class MetaDataOperations : ResourceOperation, IMetaDataOperations
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IResourceExistsOperation _resourceExistsOperation;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetResourceOperation _getResourceOperation;

    public MetaDataOperations(
        ILogger logger, 
        IStorageService storage,
        IAuthorizationService authorizationService,
        IResourceExistsOperation resourceExistsOperation,
        IReadAccessControlList readAccessControlList,
        IGetResourceOperation getResourceOperation) 
        : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _resourceExistsOperation = resourceExistsOperation;
        _readAccessControlList = readAccessControlList;
        _getResourceOperation = getResourceOperation;
    }

    /// <summary>
    /// Order matters here. A missing resource gives 404 before any rights check, and the repository
    /// root returns an empty map without authorization.
    /// </summary>
    async Task<Dictionary<string, Dictionary<string, object>>> IMetaDataOperations.GetAllAsync(
        IUserInfo currentUser, ResourcePath resourcePath)
    {
        if (await _resourceExistsOperation.RunAsync(currentUser, resourcePath) == ExistResult.NotFound)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                Properties.Resources.ResourceNotFound);
        }

        if (resourcePath.IsRoot)
            return new Dictionary<string, Dictionary<string, object>>();

        // The right checked is ReadMeta, the same one GetMetaAsync requires.
        if (!await _authorizationService.HasRightAsync(
                currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync,
                UserAction.ReadMeta))
        {
            // Guests get 401 with AuthenticationRequired, while other users get 403 with the same
            // message.
            if (currentUser.IsGuest())
            {
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.AuthenticationRequired,
                    Properties.Resources.AccessForbiddenForReadOnSource);
            }

            throw new ObrorenException(HttpStatusCode.Forbidden,
                Properties.Resources.AccessForbiddenForReadOnSource);
        }

        return await GetAllMetaAsync(resourcePath);
    }

    /// <summary>
    /// This overload takes no user and performs no rights check. Only existence is verified before
    /// metadata is read.
    /// </summary>
    async Task<Dictionary<string, Dictionary<string, object>>>
        IMetaDataOperations.GetAllAsync(ResourcePath resourcePath)
    {
        if (await _resourceExistsOperation.RunAsync(resourcePath) == ExistResult.NotFound)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                Properties.Resources.ResourceNotFound);
        }

        return await GetAllMetaAsync(resourcePath);
    }


    Task IMetaDataOperations.RemoveMetaAsync(
        IUserInfo currentUser, 
        ResourcePath resourcePath, 
        string metaName)
    {
        return RemoveMeta(currentUser, resourcePath, metaName);
    }

    /// <summary>
    /// Requires SetMeta support and the WriteMeta right. After the write, the resource is re-read
    /// so the caller gets its updated info, and ValueOrThrow raises if that lookup fails.
    /// </summary>
    async Task<IResourceInfo> IMetaDataOperations.SetMetaAsync(
        IUserInfo currentUser, ResourcePath resourcePath,
        string metaName, Dictionary<string, object> metaValues)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetMeta))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.FeatureNotSupported, Properties.Resources.MetaCannotbeSetOnThisResourceType);
        }

        if (!await _authorizationService.HasRightAsync(
                currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync,
                UserAction.WriteMeta))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Properties.Resources.AccessForbiddenForSettingMetaData);
        }

        // The write happens before the re-read, so if the re-read throws, the metadata is already
        // stored.
        await Storage.SetMetaAsync(resourcePath, metaName, metaValues);
        return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
    }

    /// <summary>
    /// Removal needs the same WriteMeta right as setting but checks its own RemoveMeta feature
    /// flag. The name is deleted through RemovePropertyAsync.
    /// </summary>
    private async Task RemoveMeta(
        IUserInfo currentUser, 
        ResourcePath resourcePath, string metaName)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.RemoveMeta))
        {
            throw new ObrorenException(
                HttpStatusCode.PreconditionFailed, 
                AppErrorCode.FeatureNotSupported, 
                Properties.Resources.MetaCannotbeRemoveOnThisResourceType);
        }

        if (!await _authorizationService.HasRightAsync(
                currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync,
                UserAction.WriteMeta))
        {
            throw new ObrorenException(
                HttpStatusCode.Forbidden,
                Properties.Resources.AccessForbiddenForRemovingMeta);
        }

        await Storage.RemovePropertyAsync(resourcePath, metaName);
    }

    /// <summary>
    /// Returns null rather than an error when the repository cannot read metadata. The rights check
    /// runs only when it can.
    /// </summary>
    public async Task<Dictionary<string, object>?> GetMetaAsync(
        IUserInfo currentUser, 
        ResourcePath resourcePath, 
        string metaName)
    {
        if (!Storage.IsRepositorySupport(
                resourcePath.GetRoot(), 
                RepositoryFeature.ReadMetaData))
        {
            return null;
        }

        if (!await _authorizationService.HasRightAsync(
                currentUser, resourcePath, 
                GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync,
                UserAction.ReadMeta))
        {
            if (currentUser.IsGuest())
            {
                throw new ObrorenException(
                    HttpStatusCode.Unauthorized, 
                    AppErrorCode.AuthenticationRequired,
                    Properties.Resources.AccessForbiddenForReadOnSource);
            }

            throw new ObrorenException(
                HttpStatusCode.Forbidden, 
                Properties.Resources.AccessForbiddenForReadOnSource);
        }

        // A leading "meta." prefix is stripped using a case-sensitive comparison. "meta.author"
        // becomes "author", while "Meta.author" and "author" pass through unchanged.
        var key = metaName.StartsWith("meta.", StringComparison.InvariantCulture) 
            ? metaName.Substring(5)
            : metaName;

        return await Storage.GetMetaAsync(resourcePath, key);
    }

    /// <summary>
    /// Shared by both GetAllAsync overloads. It returns an empty map instead of failing when
    /// ReadMetaData is unsupported.
    /// </summary>
    private async Task<Dictionary<string, Dictionary<string, object>>> GetAllMetaAsync(
        ResourcePath resourcePath)
    {
        var result = new Dictionary<string, Dictionary<string, object>>();

        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadMetaData))
        {
            return result;
        }

        return await Storage.GetAllMetaAsync(resourcePath);
    }
}
