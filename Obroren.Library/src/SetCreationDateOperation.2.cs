/*
 * Changes a resource's creation date after confirming that the repository behind its root supports
 * the feature and that the current user holds write rights. The authorization service receives
 * GetOwnerAsync and the ACL reader and resolves ownership and permissions itself. After storage
 * writes the date, the resource is read back and returned. An ObrorenException passes through
 * unchanged; any other exception becomes a 500 with the UnknownError code and the original message
 * appended.
 */
using System.Net;
using Microsoft.Extensions.Logging;

using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class SetCreationDateOperation : ResourceOperation, ISetCreationDateOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceOperation _getResourceOperation;

        public SetCreationDateOperation(
            ILogger logger,
            IStorageService storage,
            IGetResourceOperation getResourceOperation,
            IAuthorizationService authorizationService,
            IReadAccessControlList readAccessControlList
        ) :
            base(logger, storage)
        {
            _getResourceOperation = getResourceOperation;
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
        }

        /// <summary>
        /// The interface method only delegates to the private method, which holds the logic and the
        /// error handling.
        /// </summary>
        Task<IResourceInfo> ISetCreationDateOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, DateTime newCreationDate) => 
            SetCreationDateAsync(currentUser, resourcePath, newCreationDate);

        private async Task<IResourceInfo> SetCreationDateAsync(IUserInfo currentUser, ResourcePath resourcePath, DateTime newCreationDate)
        {
            try
            {
                // The feature check comes before authorization, so an unsupported repository
                // yields 412 even for a user without write rights.
                if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetCreationDate))
                {
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform, Properties.Resources.CreationDateCannotbeSetOnthisResourceType);
                }
                if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Write))
                {
                    throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForSettingCreationDate);
                }
                await Storage.SetCreationDateAsync(resourcePath, newCreationDate);
                // If ValueOrThrow throws, the catch blocks below handle it like any other failure.
                return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                // The exception is rethrown as is so that the 412 and 403 above, and Obroren
                // errors from called services, keep their status instead of becoming 500.
                throw;
            }
            catch (Exception ex)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.UnknownError,
                        Properties.Resources.ServerErrrorOccured + ex.Message);
            }
        }
    }
}
