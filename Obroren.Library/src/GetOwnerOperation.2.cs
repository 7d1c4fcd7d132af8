/*
 * Returns a resource's owner, or an empty user id for a parentless root or for a repository
 * without owner support. Otherwise the caller needs the ListSubResources right, and a 403 is
 * raised without it.
 */
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetOwnerOperation: ResourceOperation, IGetOwnerOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public GetOwnerOperation(ILogger logger, IStorageService storage, IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList) 
        : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }
    
    async Task<UserId> IGetOwnerOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        // root, cannot have owner
        if (resourcePath.ParentPath() == null)
            return (UserId)string.Empty;

        // Unsupported repositories answer with an empty id instead of an error, the same as a
        // root.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadOwner))
            return (UserId)string.Empty;

        // The right checked is listing sub-resources, not a separate owner-read action.
        if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, UserAction.ListSubResources))
        {
            throw new ObrorenException(
                HttpStatusCode.Forbidden,
                Base.Properties.Resources.AccessForbiddenForListingResource
            );
        }

        // The owner comes from the inherited GetOwnerAsync, the same delegate handed to the
        // authorization check.
        return await GetOwnerAsync(resourcePath);
    }
}
