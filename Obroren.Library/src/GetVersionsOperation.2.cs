/*
 * Lists every stored version of an entry, keyed and ordered by VersionNumber in a SortedList.
 * Repositories without version control are rejected with 412 FeatureNotSupported. Next the Read
 * right is required, and only then is storage queried.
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

public sealed class GetVersionsOperation : ResourceOperation, IGetVersionsOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;

    public GetVersionsOperation(
        ILogger logger, 
        IStorageService storage,
        IAuthorizationService authorizationService,
        IReadAccessControlList readAccessControlList) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
    }

    async Task<SortedList<VersionNumber, IVersionInfo>> IGetVersionsOperation.RunAsync(
        IUserInfo currentUser,EntryPath entryPath)
    {
        // The feature check comes before authorization. An unsupported repository therefore gives
        // 412 even to a user who lacks access.
        if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.VersionControl))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.FeatureNotSupported, Properties.Resources.ResourceTypeHasNoVersionInformation);
        }

        // This is the same Read right used for titles. A denial is reported as 403 with the
        // read-versions message.
        if (!await _authorizationService.HasRightAsync(
                currentUser, entryPath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync,
                UserAction.Read))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden,
                Properties.Resources.AccessForbiddenForReadVersions);
        }

        return await Storage.GetAllVersionsAsync(entryPath);
    }
}
