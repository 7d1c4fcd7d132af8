/*
 * Sets a resource's description property, then returns the resource as read back through the
 * get-resource operation. The repository behind the resource's root must support descriptions.
 * This is checked before the user's write right, which the authorization service resolves through
 * GetOwnerAsync and the ACL reader.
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
    public sealed class SetDescriptionOperation : ResourceOperation, ISetDescriptionOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceOperation _getResourceOperation;

        public SetDescriptionOperation(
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
        /// This operation has no try/catch, unlike the creation-date and hidden operations. Storage
        /// failures propagate as thrown, not as a 500 ObrorenException.
        /// </summary>
        async Task<IResourceInfo> ISetDescriptionOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,  string newDescription)
        {
            // Because this check runs first, an unsupported repository gives 412 regardless of the
            // user's rights.
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetDescription))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform, Properties.Resources.NoDescriptionSupport);
            }
            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.Write))
            {
                throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForSettingDescription);
            }
            // The description is stored as a plain property under PropertyNames.Description.
            // Nothing here validates the value, so an empty or null description reaches storage as
            // given.
            await Storage.SetPropertyValueAsync(resourcePath, PropertyNames.Description, newDescription);
            // Reading back after the write returns the state held in storage rather than echoing
            // the input.
            return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
        }
    }
}
