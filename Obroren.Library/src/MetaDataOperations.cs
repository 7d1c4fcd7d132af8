/*
 * Reads, sets and removes named metadata groups on resources, each group a dictionary of values.
 * The reading paths check existence or repository support first, then the read-properties
 * privilege: guests get Unauthorized and other users get Forbidden. The writing paths require
 * repository support and the write-properties privilege. One GetAllAsync overload takes no user
 * and skips authorization. GetAllMetaAsync is the shared reader, and it gives an empty dictionary
 * when the repository cannot read metadata.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class MetaDataOperations : ResourceOperation, IMetaDataOperations
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IResourceExistsOperation _resourceExistsOperation;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceInfoOperation _getResourceOperation;

        public MetaDataOperations
        (
            ILogger logger
            , IStorageService storage
            , IAuthorizationService authorizationService
            , IResourceExistsOperation resourceExistsOperation
            , IReadAccessControlList readAccessControlList
            , IGetResourceInfoOperation getResourceOperation
        ) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _resourceExistsOperation = resourceExistsOperation;
            _readAccessControlList = readAccessControlList;
            _getResourceOperation = getResourceOperation;
        }

        #region IMetaDataOperations Members

        /// <summary>
        /// The order matters. A missing resource is NotFound before any rights check, and the root
        /// gets an empty result with no authorization check. Only ExistResult.NotExists counts as
        /// missing; other results go on.
        /// </summary>
        async Task<Dictionary<string, Dictionary<string, object>>> IMetaDataOperations.GetAllAsync(IUserInfo currentUser, ResourcePath resourcePath)
        {
            if (await _resourceExistsOperation.RunAsync(currentUser, resourcePath) == ExistResult.NotExists)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Properties.Resources.ResourceNotFound);

            if (resourcePath.IsRoot)
                return new Dictionary<string, Dictionary<string, object>>();

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.ReadProperties))
            {
                // Guests get Unauthorized with the credentials-required code, while other users
                // get Forbidden with the same message.
                if (currentUser.IsGuest())
                    throw new ObrorenException(System.Net.HttpStatusCode.Unauthorized, AppErrorCode.DocumentSourceRequiredCredentials, Properties.Resources.AccessForbiddenForReadOnSource);

                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForReadOnSource);
            }

            return await GetAllMetaAsync(resourcePath);
        }

        /// <summary>
        /// This overload takes no user and runs no privilege check, only the existence check,
        /// before reading metadata.
        /// </summary>
        async Task<Dictionary<string, Dictionary<string, object>>> IMetaDataOperations.GetAllAsync(ResourcePath resourcePath)
        {
            if (await _resourceExistsOperation.RunAsync(resourcePath) == ExistResult.NotExists)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Properties.Resources.ResourceNotFound);

            return await GetAllMetaAsync(resourcePath);
        }

        Task IMetaDataOperations.RemoveMetaAsync(IUserInfo currentUser, ResourcePath resourcePath, string metaName)
        {
            return RemoveMeta(currentUser, resourcePath, metaName);
        }

        async Task<IResourceInfo> IMetaDataOperations.SetMetaAsync
        (
            IUserInfo currentUser,
            ResourcePath resourcePath,
            string metaName,
            Dictionary<string, object> metaValues
        )
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Meta))
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.MetaCannotbeSetOnThisResourceType);

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForSettingMetaData);

            await Storage.SetMetaAsync(resourcePath, metaName, metaValues);

            // After the write, the resource info is fetched again through InternalRunAsync, which
            // is given no user, and is returned to the caller.
            return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        }

        #endregion IMetaDataOperations Members

        /// <summary>
        /// Follows the same order as setting: RemoveMeta feature support, then the write-properties
        /// privilege, then removal by name in storage. The name is passed as given, with no prefix
        /// handling.
        /// </summary>
        private async Task RemoveMeta(IUserInfo currentUser, ResourcePath resourcePath, string metaName)
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.RemoveMeta))
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.MetaCannotbeRemoveOnThisResourceType);

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForRemovingMeta);

            await Storage.RemovePropertyAsync(resourcePath, metaName);
        }

        public async Task<Dictionary<string, object>> GetMetaAsync
            (
                IUserInfo currentUser,
                ResourcePath resourcePath,
                string metaName
            )
        {
            // An unsupported repository gives null here, unlike GetAllMetaAsync, which gives an
            // empty dictionary, so callers must handle null.
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadMeta))
                return null;

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.ReadProperties))
            {
                if (currentUser.IsGuest())
                    throw new ObrorenException(System.Net.HttpStatusCode.Unauthorized, AppErrorCode.DocumentSourceRequiredCredentials, Properties.Resources.AccessForbiddenForReadOnSource);

                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForReadOnSource);
            }

            // A leading "meta." is stripped with a case-sensitive invariant-culture match, so
            // "meta.author" becomes "author", while "Meta.author" and "author" pass unchanged.
            // Only this read path strips the prefix; setting and removing pass names as given.
            var fixedName = metaName.StartsWith("meta.", StringComparison.InvariantCulture) ? metaName.Substring(5) : metaName;

            return await Storage.GetMetaAsync(resourcePath, fixedName);
        }

        /// <summary>
        /// The empty dictionary covers the unsupported case; for a supported repository, storage's
        /// dictionary is returned as is.
        /// </summary>
        private async Task<Dictionary<string, Dictionary<string, object>>> GetAllMetaAsync(ResourcePath resourcePath)
        {
            var result = new Dictionary<string, Dictionary<string, object>>();

            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadMeta))
                return result;

            return await Storage.GetAllMetaAsync(resourcePath);
        }
    }
}
