/*
 * Sets or clears a resource's read-only attribute in the same order as the other property setters:
 * a repository feature check (412), a WriteProperties check (403), the storage write, then a fresh
 * read of the resource info to return. Unexpected failures are turned into a 500 with
 * FileSystem_SetAttributeFailed.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading.Tasks;

using Resources = Obroren.Base.Properties.Resources;
namespace Obroren.Library.DataLayer.Operations;

public sealed class SetReadOnlyAttributeOperation : ResourceOperation, ISetReadOnlyAttributeOperation
{
    private readonly IGetResourceInfoOperation _getResourceOperation;
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public SetReadOnlyAttributeOperation(ILogger logger, IStorageService storage, IGetResourceInfoOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<IResourceInfo> ISetReadOnlyAttributeOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, bool isReadOnly)
    {
        try
        {
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.AllowToModifyReadOnlyAttribute))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.AppCondition_NotSupported,
                    Resources.ResourcePropertiesCannotbeChangeInthisRepo);

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
              _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenChangeAttribute);

            // Authorization completes before this write, so a call that fails either check never
            // reaches storage.
            await Storage.SetReadOnlyAsync(resourcePath, isReadOnly);

            return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        }
        catch (ObrorenException)
        {
            // Typed exceptions, including the 412 and 403 thrown above, leave unchanged; only
            // unexpected failures are converted below.
            throw;
        }
        catch (Exception ex)
        {
            // Unexpected failures become a 500 with FileSystem_SetAttributeFailed, the same code
            // the hidden-attribute operation uses.
            throw new ObrorenException(HttpStatusCode.InternalServerError,
                AppErrorCode.FileSystem_SetAttributeFailed,
                Resources.ServerErrrorOccured + ex.Message);
        }
    }
}
