/*
 * Creates a new folder under a parent folder for the current user and returns it as read back from
 * storage. The steps run in a fixed order: parent null check, feature support, name validation,
 * duplicate check, rights check, creation, then recording the creator as owner. A failure inside
 * the try that is an ObrorenException is rethrown untouched, so its status and code reach the
 * caller. Any other exception is wrapped in a plain Exception with a folder-creation message.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Base.Properties;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    /// <summary>
    /// Creates a folder.
    /// </summary>
    public sealed class CreateCollectionOperation : ResourceOperation, ICreateCollectionOperation
    {
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly ISecurity _securityService;
        private readonly IAuthorizationService _authorizationService;
        private readonly IGetResourceOperation _getResourceOperation;

        public CreateCollectionOperation(ILogger logger,
                                     IStorageService storage,
                                     IAuthorizationService authorizationService,
                                     IReadAccessControlList readAccessControlList,
                                     IGetResourceOperation getResourceOperation,
                                     ISecurity securityService) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
            _getResourceOperation = getResourceOperation;
            _securityService = securityService;
        }

        async Task<IResourceInfo> ICreateCollectionOperation.RunAsync(IUserInfo currentUser,
                                                                      ContainerPath parentPath,
                                                                      string newCollectionName)
        {
            // A null parent is rejected before the try block with the RootAlreadyExists message,
            // so this error is never wrapped.
            if (parentPath == null)
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.RootAlreadyExists);
            }

            try
            {
                //First check if the supplied parentPath supports creation of subcollections.
                if (!Storage.IsRepositorySupport(parentPath,
                                                 RepositoryFeature.CreateFolder))
                {
                    throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    AppErrorCode.OperationNotSupportedByResource,
                    Resources.SubCollectionCannotbeCreatedInThisResourceType);
                }

                //Check if supplied folder name is correct
                if (!RuleHelper.IsValidFileName(newCollectionName, out string message))
                {
                    // The validator's own message is passed to the caller, so the reason text
                    // comes from RuleHelper rather than from the resource strings.
                    throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    AppErrorCode.InvalidCollectionName,
                    message);
                }

                // The new path is built once and reused for the duplicate check, the creation and
                // the owner property.
                var newFolderPath = parentPath.AppendCollectionName(newCollectionName);

                //Check if folder name doesn't already exist on supplied parrentPath.
                if ((await Storage.IsExistsAsync(newFolderPath)) > 0)
                {
                    // IsExistsAsync returns a count, and any positive value is a conflict; for
                    // example, one existing folder with that name gives 1 and a Conflict error.
                    throw new ObrorenException(
                    HttpStatusCode.Conflict,
                    AppErrorCode.MultipleResourceDuplicatesExists,
                    Resources.ResourceAlreadyExists);
                }

                //Check if user has access to create a new folder in supplied parentPath.
                if (!await _authorizationService.HasRightAsync(currentUser,
                                                               parentPath,
                                                               GetOwnerAsync,
                                                               _readAccessControlList.ReadResourceAclAsync,
                                                               UserAction.CreateCollection)
                    && !_securityService.HasAdministrativeRole(currentUser))
                {
                    // The CreateCollection right on the parent is enough, and an administrative
                    // role makes up for its absence.
                    throw new ObrorenException(
                    HttpStatusCode.Forbidden,
                    AppErrorCode.UserHasNoRightForCreateCollection,
                    Resources.AccessForbiddenForCreatingFolder);
                }

                await Storage.CreateCollectionAsync(newFolderPath);

                // The creator is recorded as owner by storing the string form of their user id as
                // a property of the new folder.
                await Storage.SetPropertyValueAsync(newFolderPath, PropertyNames.Owner, currentUser.UserId().ToString());

                // ValueOrThrow unwraps the read-back resource; if it throws anything other than an
                // ObrorenException, the catch below wraps it.
                return (await _getResourceOperation.RunAsync(newFolderPath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                // A bare throw keeps the original status code, error code and stack trace, instead
                // of letting the general catch below wrap them.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a storage error, becomes a generic Exception whose
                // inner exception keeps the cause.
                throw new Exception(Resources.FolderCreateError, ex);
            }
        }
    }
}
