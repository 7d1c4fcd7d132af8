/*
 * Sets or clears a resource's hidden attribute in the same sequence as the other setters: a
 * repository feature check, a write-right check through the authorization service, the storage
 * write, and a read-back through the get-resource operation. Exceptions other than
 * ObrorenException are wrapped as 500s, here with the InternalServerError app code rather than
 * UnknownError.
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
    public sealed class SetHiddenAttributeOperation : ResourceOperation, ISetHiddenAttributeOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceOperation _getResourceOperation;

        public SetHiddenAttributeOperation(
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

        async Task<IResourceInfo> ISetHiddenAttributeOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, bool isHidden)
        {
            try
            {
                // An unsupported repository yields 412 before any owner or ACL lookup takes place.
                if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetHiddenAttribute))
                {
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform, Properties.Resources.AttributesCannotbeChangeOnThisResourceType);
                }
                if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Write))
                {
                    throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenChangeAttribute);
                }
                // isHidden is passed straight through, so the same call both hides and unhides.
                await Storage.SetHiddenAsync(resourcePath, isHidden);
                return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                // Rethrowing keeps the status of Obroren errors, including the 412 and 403 thrown
                // above.
                throw;
            }
            catch (Exception ex)
            {
                // Only the caught exception's message is appended to the resource text; its type
                // and stack trace are not carried into the new exception.
                throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.InternalServerError,
                        Properties.Resources.ServerErrrorOccured + ex.Message);
            }
        }
    }
}
