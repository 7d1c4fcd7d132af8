/*
 * Lists the versions of an entry, keyed by version number, as storage reports them. The repository
 * must support versions, or a PreconditionFailed error with the operation-not-supported code is
 * thrown. Then the caller needs the read privilege on the entry, or gets Forbidden. Only after
 * both checks is storage asked for the history.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class GetVersionsOperation : ResourceOperation, IGetVersionsOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;

        public GetVersionsOperation
        (
            ILogger logger
            , IStorageService storage
            , IAuthorizationService authorizationService
            , IReadAccessControlList readAccessControlList
        ) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through
        /// IGetVersionsOperation and not on the class itself.
        /// </summary>
        async Task<SortedList<VersionNumber, IVersionInfo>> IGetVersionsOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
        {
            if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.Version))
                throw new ObrorenException(
                    System.Net.HttpStatusCode.PreconditionFailed,
                    AppErrorCode.OperationNotSupported,
                    Properties.Resources.ResourceTypeHasNoVersionInformation
                );

            // Read rights are required to read the history. The feature check runs before this one,
            // so unsupported repositories report PreconditionFailed even to users without access.
            if (!await _authorizationService.HasRightAsync(currentUser, entryPath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.Read))
                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForReadVersions);

            // The SortedList orders its entries by VersionNumber keys, and this method adds no
            // filtering of its own.
            return await Storage.GetAllVersionsAsync(entryPath);
        }
    }
}
