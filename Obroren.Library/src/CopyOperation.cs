/*
 * Copies a document or a folder into a target folder under a new name, with one interface overload
 * for each kind. Both overloads run the same guards in a fixed order: repository feature support,
 * existence of source and target, the Copy right on the source, then an add right on the target.
 * Each guard fails with an ObrorenException carrying its own HTTP status and error code. Only
 * after every guard passes is the storage copy run. The new resource is then read back through the
 * injected get-resource operation and returned.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Base.Properties;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class CopyOperation : ResourceOperation, ICopyOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IGetResourceOperation _getResourceOperation;
        private readonly IResourceExistsOperation _resourceExistsOperation;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly ISecurity _securityService;

        public CopyOperation(ILogger logger,
                             IStorageService storage,
                             IAuthorizationService authorizationService,
                             IReadAccessControlList readAccessControlList,
                             IResourceExistsOperation resourceExistsOperation,
                             IGetResourceOperation getResourceOperation,
                             ISecurity securityService) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
            _resourceExistsOperation = resourceExistsOperation;
            _getResourceOperation = getResourceOperation;
            _securityService = securityService;
        }

        /// <summary>
        /// Copies a single document into targetPath as targetResourceName; copyOptions and
        /// tempLocation go to storage unchanged.
        /// </summary>
        async Task<IResourceInfo> ICopyOperation.RunAsync(IUserInfo currentUser,
                                                            EntryPath sourcePath,
                                                            ContainerPath targetPath,
                                                            string targetResourceName,
                                                            CopyOptions copyOptions, string? tempLocation)
        {
            // For a document, feature support is looked up on the root of its path, while the
            // folder overload checks the folder path itself.
            if (!Storage.IsRepositorySupport(sourcePath.GetRoot(), RepositoryFeature.CopyDocument))
            {
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    AppErrorCode.OperationNotSupportedByResource,
                    Resources.ResourceTypeCannotbeCopied);
            }
            // Existence is checked before rights, so a missing source or target yields NotFound
            // before any authorization is attempted.
            bool doesSourceExist = await _resourceExistsOperation.RunAsync(currentUser, sourcePath);
            if (!doesSourceExist)
            {
                throw new ObrorenException(
                    HttpStatusCode.NotFound,
                    AppErrorCode.ResourceForCopySourceNotFound,
                    Resources.DocumentNotFound);
            }

            // The target checked here is the containing folder, which must already exist; nothing
            // in this method checks for an existing entry named targetResourceName.
            bool doesTargetExist = await _resourceExistsOperation.RunAsync(currentUser, targetPath);

            if (!doesTargetExist)
            {
                throw new ObrorenException(
                    HttpStatusCode.NotFound,
                    AppErrorCode.ResourceForCopyTargetNotFound,
                    Resources.DocumentNotFound);
            }

            //Check if user has access to source for reading
            if (!await _authorizationService.HasRightAsync(currentUser,
                                                            sourcePath,
                                                            GetOwnerAsync,
                                                            _readAccessControlList.ReadResourceAclAsync,
                                                            UserAction.Copy))
            {
                // Reached when the Copy right is missing on the source; the owner lookup and the
                // ACL reader are passed as method groups, so the authorization service calls them
                // as it needs.
                throw new ObrorenException(
                    HttpStatusCode.Forbidden,
                    AppErrorCode.UserHasNoRightForCopyOnSource,
                    Resources.AccessForbiddenForReadOnSource);
            }

            //Check if user has access to target for add new resource
            if (!await _authorizationService.HasRightAsync(currentUser,
                                                            targetPath,
                                                            GetOwnerAsync,
                                                            _readAccessControlList.ReadResourceAclAsync,
                                                            UserAction.Write))
            {
                // For a document copy the target needs the Write right, and there is no
                // administrative override, unlike the folder overload.
                throw new ObrorenException(
                    HttpStatusCode.Forbidden,
                    AppErrorCode.UserHasNoRightForCopyOnTarget,
                    Resources.AccessForbiddenForAddOnTarget);
            }

            // Copying happens only after all guards pass; any exception from storage propagates
            // unwrapped, since this method has no catch.
            await Storage.CopyAsync(sourcePath, targetPath, targetResourceName, copyOptions, tempLocation);

            // The result path is the target folder plus the new name; for example, target folder
            // Reports with name q1.docx gives the entry q1.docx inside Reports.
            EntryPath resultPath = targetPath.AppendEntryName(targetResourceName);

            // Match returns the resource on success and rethrows an error value as-is, so a
            // read-back failure surfaces after the copy has already been made in storage.
            return (await _getResourceOperation.RunAsync(resultPath)).Match(r => r, ex => { throw ex; });
        }

        /// <summary>
        /// Copies a whole folder into targetPath as a new sub-folder named targetResourceName.
        /// </summary>
        async Task<IResourceInfo> ICopyOperation.RunAsync(IUserInfo currentUser,
                                                            ContainerPath sourcePath,
                                                            ContainerPath targetPath,
                                                            string targetResourceName,
                                                            CopyOptions copyOptions,
                                                            string? tempLocation)
        {
            if (!Storage.IsRepositorySupport(sourcePath, RepositoryFeature.CopyFolder))
            {
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    AppErrorCode.OperationNotSupportedByResource,
                    Resources.ResourceTypeCannotbeCopied);
            }

            // Source and target existence use the same checks and error codes as the document
            // overload, only on folder paths.
            bool doesSourceExist = await _resourceExistsOperation.RunAsync(currentUser, sourcePath);
            if (!doesSourceExist)
            {
                throw new ObrorenException(
                    HttpStatusCode.NotFound,
                    AppErrorCode.ResourceForCopySourceNotFound,
                    Resources.DocumentNotFound);
            }

            bool doesTargetExist = await _resourceExistsOperation.RunAsync(currentUser, targetPath);

            if (!doesTargetExist)
            {
                throw new ObrorenException(
                    HttpStatusCode.NotFound,
                    AppErrorCode.ResourceForCopyTargetNotFound,
                    Resources.DocumentNotFound);
            }

            //Check if user has access to source for reading
            if (!await _authorizationService.HasRightAsync(currentUser,
                                                            sourcePath,
                                                            GetOwnerAsync,
                                                            _readAccessControlList.ReadResourceAclAsync,
                                                            UserAction.Copy))
            {
                throw new ObrorenException(
                    HttpStatusCode.Forbidden,
                    AppErrorCode.UserHasNoRightForCopyOnSource,
                    Resources.AccessForbiddenForReadOnSource);
            }

            //Check if user has access to target for add new resource
            if (!await _authorizationService.HasRightAsync(currentUser,
                                                            targetPath,
                                                            GetOwnerAsync,
                                                            _readAccessControlList.ReadResourceAclAsync,
                                                            UserAction.CreateCollection)
                && !_securityService.HasAdministrativeRole(currentUser))
            {
                // Adding a folder to the target needs the CreateCollection right, but a user with
                // an administrative role passes even without it; the source check has no such
                // override.
                throw new ObrorenException(
                    HttpStatusCode.Forbidden,
                    AppErrorCode.UserHasNoRightForCopyOnTarget,
                    Resources.AccessForbiddenForAddOnTarget);
            }

            await Storage.CopyAsync(sourcePath, targetPath, targetResourceName, copyOptions, tempLocation);

            // The result is addressed as a folder path by appending targetResourceName as a
            // collection name rather than an entry name.
            ContainerPath resultPath = targetPath.AppendCollectionName(targetResourceName);

            // Read back and unwrapped the same way as a copied document.
            return (await _getResourceOperation.RunAsync(resultPath)).Match(r => r, ex => { throw ex; });
        }
    }
}
