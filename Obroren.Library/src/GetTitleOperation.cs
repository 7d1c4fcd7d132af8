/*
 * Returns a resource's title from storage after two checks. A repository without the title feature
 * yields an empty string. Otherwise the caller must hold the list privilege on the path, judged by
 * the authorization service with the base class's owner lookup and the ACL reader.
 */
using System;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class GetTitleOperation : ResourceOperation, IGetTitleOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;

        public GetTitleOperation(ILogger logger
            , IStorageService storage
            , IAuthorizationService authorizationService
            , IReadAccessControlList readAccessControlList
        ) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
        }

        async Task<string> IGetTitleOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
        {
            // The feature check comes first, so an unsupported repository answers with an empty
            // title even to a caller without rights.
            if (!Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.Title))
                return string.Empty;

            if (!await _authorizationService.HasRightAsync(currentUser, resourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.List))
                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForListingResource);

            return await Storage.GetTitleAsync(resourcePath);
        }
    }
}
