/*
 * Sets or clears a resource's read-only attribute behind the same gates as owner changes:
 * repository support first (412), then a rights check through the authorization service (403). The
 * storage write is followed by a fresh read of the resource, and every failure leaves as an
 * ObrorenException.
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

public sealed class SetReadOnlyAttributeOperation : ResourceOperation, ISetReadOnlyAttributeOperation
{
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public SetReadOnlyAttributeOperation(ILogger logger, IStorageService storage, IGetResourceOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<IResourceInfo> ISetReadOnlyAttributeOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        bool isReadOnly)
    {
        // Only ObrorenException leaves this method unchanged; anything else becomes a 500 with
        // the original message appended.
        try
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetReadOnlyAttribute))
            {
                var errorMessage = Properties.Resources.AttributesCannotbeChangeOnThisResourceType;
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.NotSupported, errorMessage);
            }

            // The action checked here is the same one SetOwnerOperation asks for, so a caller
            // allowed to change the owner is also allowed to change this attribute.
            var hasRight = await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, UserAction.SetOwner);
            if (!hasRight)
                throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenChangeAttribute);

            // Errors from the storage write or the read-back reach the general catch below and are
            // reported as 500 with their message appended.
            await Storage.SetReadOnlyAsync(resourcePath, isReadOnly);
            return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception e)
        {
            // The resource text and e.Message are joined with no separator, and the original
            // exception is not kept as the inner exception.
            throw new ObrorenException(HttpStatusCode.InternalServerError,
                AppErrorCode.ServerOperationFailure, Properties.Resources.ServerErrrorOccured + e.Message);
        }
    }
}
