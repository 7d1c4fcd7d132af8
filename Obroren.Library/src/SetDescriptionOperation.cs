/*
 * Stores a new description for a resource as its Description property. The repository root must
 * allow description changes (412 otherwise), and the user must hold WriteProperties (403
 * otherwise). It then returns freshly read resource info. No exception handler wraps the body, so
 * storage failures reach the caller with their own type rather than as a 500 ObrorenException.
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

public sealed class SetDescriptionOperation : ResourceOperation, ISetDescriptionOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetResourceInfoOperation _getResourceOperation;

    public SetDescriptionOperation(ILogger logger, IStorageService storage, IGetResourceInfoOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<IResourceInfo> ISetDescriptionOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string newDescription)
    {
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.AllowToModifyDescription))
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.AppCondition_NotSupported,
                Resources.NoDescriptionSupport);

        if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
            _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForSettingDescription);

        // The description is written as a generic property value, and the string goes to storage
        // as given: this method does not check it for null or empty text.
        await Storage.SetPropertyValueAsync(resourcePath, PropertyNames.Description, newDescription);

        // Reading the resource back after the write returns the state storage now holds rather
        // than the value that was sent.
        return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
    }
}
