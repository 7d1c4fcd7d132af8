/*
 * Sets the owner property of a resource behind two gates: the repository must support owner
 * changes, and the caller must hold the SetOwner right. The rights check receives this class's
 * owner lookup and the ACL reader as callbacks. The new owner is then written as a property, and
 * the resource is read back fresh.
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

public sealed class SetOwnerOperation : ResourceOperation, ISetOwnerOperation
{
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public SetOwnerOperation(ILogger logger, IStorageService storage, IGetResourceOperation getResourceOperation,
        IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<IResourceInfo> ISetOwnerOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
        string newOwner)
    {
        // The support check comes before the rights check, so on a repository without owner
        // support every caller gets 412, even one who lacks the right.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.SetOwner))
        {
            var errorMessage = Properties.Resources.OwnerInfoNotAvaible;
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.NotSupported, errorMessage);
        }

        // The authorization service gets GetOwnerAsync and ReadResourceAclAsync as delegates
        // rather than values, so it decides which of them to call.
        var hasRight = await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
            _readAccessControlList.ReadResourceAclAsync, UserAction.SetOwner);
        if (!hasRight)
            throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForSettingOwner);

        await Storage.SetPropertyValueAsync(resourcePath, PropertyNames.Owner, newOwner);
        // Re-reading after the write returns the stored state; a failed lookup throws through
        // ValueOrThrow.
        return (await _getResourceOperation.RunAsync(resourcePath)).ValueOrThrow();
    }
}
