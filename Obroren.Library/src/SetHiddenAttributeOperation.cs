/*
 * Turns a resource's hidden attribute on or off. It checks that the repository root permits
 * hidden-attribute changes, then that the user holds WriteProperties. It then asks storage to set
 * the flag and returns the re-read resource info. Typed ObrorenException errors keep their status;
 * other failures become a 500 tagged FileSystem_SetAttributeFailed.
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

public sealed class SetHiddenAttributeOperation : ResourceOperation, ISetHiddenAttributeOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetResourceInfoOperation _getResourceOperation;

    public SetHiddenAttributeOperation(ILogger logger, IStorageService storage, IGetResourceInfoOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<IResourceInfo> ISetHiddenAttributeOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, bool isHidden)
    {
        try
        {
            // A failed feature check uses the same message as the read-only operation, so the text
            // does not say which attribute was refused.
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.AllowToModifyHiddenAttribute))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.AppCondition_NotSupported,
                    Resources.ResourcePropertiesCannotbeChangeInthisRepo);

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
             _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenChangeAttribute);

            // The flag is written without first comparing it with the current value, so sending
            // the value already set still reaches storage.
            await Storage.SetHiddenAsync(resourcePath, isHidden);

            return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // ex.Message is concatenated directly onto the resource string, so any separator
            // between the two must come from that resource text.
            throw new ObrorenException(HttpStatusCode.InternalServerError,
                AppErrorCode.FileSystem_SetAttributeFailed,
                Resources.ServerErrrorOccured + ex.Message);
        }
    }
}
