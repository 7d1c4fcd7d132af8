/*
 * Changes a resource's creation date after two checks. The repository root must allow
 * creation-date changes, and the current user must hold WriteProperties on the resource, judged
 * against its owner and access control list. After storage applies the date, the resource info is
 * read back and returned, so callers see the stored state rather than an echo of their input.
 * Errors already raised as ObrorenException pass through with their status; any other failure
 * becomes a 500 response.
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

public sealed class SetCreationDateOperation : ResourceOperation, ISetCreationDateOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetResourceInfoOperation _getResourceOperation;

    public SetCreationDateOperation(ILogger logger, IStorageService storage, IGetResourceInfoOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    Task<IResourceInfo> ISetCreationDateOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, DateTime newCreationDate)
        => this.SetCreationDateAsync(currentUser, resourcePath, newCreationDate);

    private async Task<IResourceInfo> SetCreationDateAsync(IUserInfo currentUser, ResourcePath resourcePath, DateTime newCreationDate)
    {
        try
        {
            // The feature check runs before authorization, so an unsupported repository answers
            // 412 even to a user who lacks the right.
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.AllowToModifyCreationDate))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.AppCondition_NotSupported,
                    Resources.CreationDateCannotbeSetOnthisResourceType);

            // GetOwnerAsync and ReadResourceAclAsync are passed as method groups, not as fetched
            // values, and the authorization service is left to call them.
            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForSettingCreationDate);

            await Storage.SetCreationDateAsync(resourcePath, newCreationDate);
            
            return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        }
        catch (ObrorenException)
        {
            // Rethrowing as is keeps the 412 and 403 above from being turned into a 500 by the
            // handler below.
            throw;
        }
        catch (Exception ex)
        {
            // The original exception message is appended to the resource text, so the client sees
            // the underlying cause after the generic server-error wording.
            throw new ObrorenException(HttpStatusCode.InternalServerError,
                AppErrorCode.FileSystem_Error,
                Resources.ServerErrrorOccured + ex.Message);
        }

    }
}
