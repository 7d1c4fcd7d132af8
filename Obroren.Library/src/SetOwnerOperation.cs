/*
 * Replaces a resource's owner, stored as the Owner property. The repository root must allow owner
 * changes, and the current user must hold WriteProperties. Authorization looks up the owner
 * through GetOwnerAsync before the new value is written, so the check is made against the existing
 * owner. The updated resource info is read back and returned; failures other than the two checks
 * propagate unwrapped.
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

public sealed class SetOwnerOperation : ResourceOperation, ISetOwnerOperation
{
    private readonly IGetResourceInfoOperation _getResourceOperation;
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public SetOwnerOperation(ILogger logger, IStorageService storage, IGetResourceInfoOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<IResourceInfo> ISetOwnerOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string newOwner)
    {
        // An unsupported repository answers 412 before any access rights are evaluated.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.AllowToModifyOwner))
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.AppCondition_NotSupported,
                Resources.OwnerInfoNotAvaible);

        if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
            _readAccessControlList.ReadResourceAclAsync, Privileges.WriteProperties))
            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForSettingOwner);

        // The new owner string is stored as given; this method does not check that it names a
        // known user.
        await Storage.SetPropertyValueAsync(resourcePath, PropertyNames.Owner, newOwner);

        return (await _getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
    }
}
