/*
 * Returns a resource's description text after checking that its repository supports descriptions
 * and that the caller holds the List privilege. A root resource and unsupported repositories yield
 * an empty string rather than an error, while a failed rights check throws Forbidden.
 */
using System.Net;
using Obroren.Base;
using Obroren.Base.Extensions;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetDescriptionOperation : ResourceOperation, IGetDescriptionOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public GetDescriptionOperation(ILogger logger, IStorageService storage, IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<string> IGetDescriptionOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        // root doesnt have description
        if (resourcePath.ParentPath() is null)
        {
            return string.Empty;
        }
        
        // check repository feature
        // check feature support
        if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Description) )
        {
            return string.Empty;
        }
        
        // Descriptions need only List, not ReadContent. The rights check comes after the two early
        // returns, so roots and unsupported repositories answer empty without it.
        if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.List))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Resources.AccessForbiddenForListingResource);
        }

        return await this.Storage.GetDescAsync(resourcePath); 
    }
}
