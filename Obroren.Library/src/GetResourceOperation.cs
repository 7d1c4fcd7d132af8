using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    /// <summary>
    /// Reads a resource's info from storage, makes sure its stored kind (collection or entry)
    /// matches the kind of path requested, and then applies a read check. Overloads without a user
    /// pass a check that always yields true. Overloads with a user ask the authorization service,
    /// handing it the owner lookup and the ACL reader.
    /// </summary>
    public sealed class GetResourceOperation : ResourceOperation, IGetResourceOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetTitleOperation _getTitleOperation;

        public GetResourceOperation(ILogger logger, IStorageService storage, 
            IAuthorizationService authorizationService, IGetTitleOperation getTitleOperation,
            IReadAccessControlList readAccessControlList) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _getTitleOperation = getTitleOperation;
            _readAccessControlList = readAccessControlList;
        }

        /// <summary>
        /// Dispatches on IsCollectionPath and casts so that the matching GetResourceAsync overload
        /// runs, with its own kind check and root rules; the cast throws InvalidCastException if
        /// the runtime type disagrees with the flag.
        /// </summary>
        async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
        {
            if (resourcePath.IsCollectionPath)
            {
                return await GetResourceAsync((ContainerPath)resourcePath, async (ResourcePath path) =>
                {
                    // The owner lookup and the ACL reader are passed as delegates for the
                    // authorization service to invoke, together with the Read action being
                    // checked.
                    return await _authorizationService.HasRightAsync(currentUser, path,
                        GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Read);
                });
            }
            return await GetResourceAsync((EntryPath)resourcePath, async (ResourcePath path) =>
            {
                return await _authorizationService.HasRightAsync(currentUser, path,
                    GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Read);
            });
        }

        /// <summary>
        /// No authorization: the check always yields true, so only the storage lookup, the kind
        /// check or the ReadGrantedPaths rule decide the outcome.
        /// </summary>
        async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(EntryPath resourcePath)
        {
            return await GetResourceAsync(resourcePath, (ResourcePath path) => Task.FromResult(true));
        }

        /// <summary>
        /// Same dispatch as the user overload, but every branch gets an always-true check.
        /// </summary>
        async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(ResourcePath resourcePath)
        {
            if (resourcePath.IsCollectionPath)
            {
                return await GetResourceAsync((ContainerPath)resourcePath, 
                    (ResourcePath path) => Task.FromResult(true));
            }
            return await GetResourceAsync((EntryPath)resourcePath, 
                (ResourcePath path) => Task.FromResult(true));
        }

        async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(ContainerPath containerPath)
        {
            return await GetResourceAsync(containerPath, (ResourcePath path) => Task.FromResult(true));
        }

        async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(IUserInfo currentUser, 
            EntryPath resourcePath)
        {
            return await GetResourceAsync(resourcePath, async (ResourcePath path) =>
            {
                return await _authorizationService.HasRightAsync(currentUser, path,
                    GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Read);
            });
        }

        async Task<Result<IResourceInfo>> IGetResourceOperation.RunAsync(IUserInfo currentUser, 
            ContainerPath containerPath)
        {
            // Returns the HasRightAsync task directly instead of awaiting it inside the lambda;
            // the resulting bool is the same as in the other user overloads.
            return await GetResourceAsync(containerPath, (ResourcePath resourcePath) =>
            {
                return _authorizationService.HasRightAsync(currentUser, resourcePath,
                    GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Read);
            });
        }

        /// <summary>
        /// Entry variant: the lambda below decides the final result for a resource that storage
        /// returned and that passed the entry kind check.
        /// </summary>
        private async Task<Result<IResourceInfo>> GetResourceAsync(EntryPath resourcePath, 
            Func<ResourcePath, Task<bool>> authorizationJobAsync)
        {
            return await GetDocumentStoreItemAsync(resourcePath)
                .SelectAsync(async (IResourceInfo resourceInfo) =>
                {
                    ResourcePath path = resourcePath;
                    // Entries bypass authorization only when their root is among
                    // Constants.ReadGrantedPaths; this root comes from the requested path, while
                    // the check below is given the stored resourceInfo.Path.
                    if (path.GetRoot().IsRootPath(Constants.ReadGrantedPaths))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    // Authorization is asked about the stored path rather than the requested one.
                    if (await authorizationJobAsync(resourceInfo.Path))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    // A denied read becomes a failed result carrying 403 Forbidden instead of an
                    // exception being thrown.
                    return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.Forbidden,
                        Resources.AccessForbiddenForListingResource));
                });
        }

        private async Task<Result<IResourceInfo>> GetResourceAsync(ContainerPath resourcePath, 
            Func<ResourcePath, Task<bool>> authorizationJob)
        {
            return await GetDocumentStoreItemAsync((ContainerPath)resourcePath)
                .SelectAsync(async (IResourceInfo resourceInfo) =>
                {
                    // Unlike the entry variant, the root here comes from the stored path. The
                    // check is also skipped when IsRootPath() holds with no arguments, as well as
                    // when the root is in ReadGrantedPaths.
                    var root = resourceInfo.Path.GetRoot();
                    if (root.IsRootPath() || root.IsRootPath(Constants.ReadGrantedPaths))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    if (await authorizationJob(resourceInfo.Path))
                    {
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    }

                    return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.Forbidden,
                        Resources.AccessForbiddenForListingResource));
                });
        }

        /// <summary>
        /// Keeps the storage result only if it is a collection. An entry found at a container path
        /// becomes 404 NotFound with the "cannot end with slash" message, and a storage failure is
        /// passed through unchanged.
        /// </summary>
        private async Task<Result<IResourceInfo>> GetDocumentStoreItemAsync(ContainerPath containerPath)
        {
            return (await Storage.GetResourceInfoAsync(containerPath))
                .Match(resourceInfo => resourceInfo.IsCollection
                        ? Result<IResourceInfo>.Ok(resourceInfo)
                        : Result<IResourceInfo>
                            .Fail(new ObrorenException(HttpStatusCode.NotFound, 
                            Resources.EntryTypeResourcesCannotEndWithSlash)), 
                    ex => Result<IResourceInfo>.Fail(ex));
        }

        /// <summary>
        /// Mirror of the container lookup: a collection found at an entry path becomes 404 NotFound
        /// with the "must end with slash" message, and storage failures pass through unchanged.
        /// </summary>
        private async Task<Result<IResourceInfo>> GetDocumentStoreItemAsync(EntryPath entryPath)
        {
            return (await Storage.GetResourceInfoAsync(entryPath))
                .Match(resourceInfo => !resourceInfo.IsCollection
                        ? Result<IResourceInfo>.Ok(resourceInfo)
                        : Result<IResourceInfo>
                            .Fail(new ObrorenException(HttpStatusCode.NotFound, 
                            Resources.CollectionTypeResourceMustEndWithSlash)), 
                    ex => Result<IResourceInfo>.Fail(ex));
        }
    }
}
