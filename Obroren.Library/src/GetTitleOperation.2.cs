/*
 * Returns a resource's title from storage to a user who holds the Read right on it. The repository
 * feature check runs first. A repository without title support therefore yields an empty string
 * and no access check is made.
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

public sealed class GetTitleOperation : ResourceOperation, IGetTitleOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public GetTitleOperation(
        ILogger logger,
        IStorageService storage,
        IAuthorizationService authorizationService,
        IReadAccessControlList readAccessControlList) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<string> IGetTitleOperation.RunAsync(
        IUserInfo currentUser, ResourcePath resourcePath)
    {
        // An unsupported repository is not an error here. Callers get an empty title, whereas the
        // version and lock operations throw 412.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadTitle))
        {
            return string.Empty;
        }

        // Rights come from the owner lookup and the resource ACL, both passed as delegates. A
        // denial raises 403 with the listing message.
        if (!await _authorizationService.HasRightAsync(
                currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, UserAction.Read))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Properties.Resources.AccessForbiddenForListingResource);
        }

        return await Storage.GetTitleAsync(resourcePath);
    }
}
