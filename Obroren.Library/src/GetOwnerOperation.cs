/*
 * Returns the owner of a resource, but only to a user who holds the List privilege on it. Paths
 * with no parent, and repositories without full feature support, yield an empty user id before any
 * rights check. Otherwise the authorization service decides access, and a denial throws Forbidden.
 * After a successful check, the base class's GetOwnerAsync lookup supplies the result.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetOwnerOperation : ResourceOperation, IGetOwnerOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public GetOwnerOperation(ILogger logger, IStorageService storage, IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList)
        : base(logger, storage)
    {
        _authorizationService = authorizationService ;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<UserId> IGetOwnerOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        // A path with no parent has no owner to look up, so an empty id is returned before storage
        // or authorization is consulted.
        if (resourcePath.ParentPath() is null)
        {
            return (UserId)string.Empty;
        }

        var containerPath = resourcePath.GetRoot();

        // An unsupported repository gives the empty id rather than an error.
        if (Storage.IsRepositorySupport(containerPath, RepositoryFeature.Full) == false)
        {
            return (UserId)string.Empty;
        }

        // The owner lookup and ACL reader are passed in as callbacks, so the authorization service
        // can resolve ownership and permissions itself.
        if (await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.List) == false)
        {
            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForListingResource);
        }

        return await GetOwnerAsync(resourcePath);
    }
}
