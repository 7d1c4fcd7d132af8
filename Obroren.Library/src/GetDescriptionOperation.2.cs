/*
 * Returns a resource's description. The root check and the repository check both return early with
 * no rights lookup, and only then is the caller's listing right checked, with GetOwnerAsync and
 * the ACL reader handed to the authorization service. Storage is read only after that check
 * passes.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetDescriptionOperation:ResourceOperation, IGetDescriptionOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public GetDescriptionOperation(ILogger logger, IStorageService storage, IAuthorizationService authorizationService
        , IReadAccessControlList readAccessControlList) :
        base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    /// <summary>
    /// The top-level root and repositories without description support yield an empty string rather
    /// than an error.
    /// </summary>
    async Task<string> IGetDescriptionOperation.RunAsync(
        IUserInfo currentUser
        , ResourcePath resourcePath
    )
    {
        // root folder
        if (resourcePath.ParentPath() == null)
            return string.Empty;

        // The feature is looked up on the resource's root, so every path in one repository gets
        // the same answer.
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.ReadDescription))
            return string.Empty;

        // Reading a description requires the listing right, not the read-content right.
        if (!await _authorizationService.HasRightAsync(
                currentUser
                , resourcePath
                , GetOwnerAsync
                , _readAccessControlList.ReadResourceAclAsync
                , UserAction.ListSubResources
            ))
        {
            // Unlike the two early exits above, a missing right is an error, and storage is never
            // read in that case.
            throw new ObrorenException(
                HttpStatusCode.Forbidden
                , Base.Properties.Resources.AccessForbiddenForListingResource
            );
        }

        return await Storage.GetDescAsync(resourcePath);
    }
}
