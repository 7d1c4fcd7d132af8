/*
 * Stores new content for a resource as a version, and only the user who holds its lock may do it.
 * PutVersionAsync runs checks in a fixed order: the repository must support history, then the
 * cut-off check runs, then the lock is checked, then authorization. Only after these pass does it
 * run the deferred storage job, so a rejected request writes nothing. Both RunAsync overloads
 * differ only in where the content comes from, either a byte array or a temporary file path. After
 * writing, a checkout lock leaves the content in the workspace, and any other lock publishes it as
 * the next version number.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Obroren.Abstractions;

using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;

using Obroren.Storage.Abstractions;

using Obroren.Types;

using Microsoft.Extensions.Logging;

using System.Net;
using ArgumentNullException = System.ArgumentNullException;
using DateTime = System.DateTime;
using Resources = Obroren.Base.Properties.Resources;

namespace Obroren.Library.DataLayer.Operations;

public sealed class PutVersionOperation : ResourceOperation, IPutVersionOperation
{
    private readonly IGetVersionsOperation _getVersionsOperation;
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IGetResourceInfoOperation _getResourceOperation;
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetOwnerOperation _getOwnerOperation;
    private readonly ICutOffOperations _getCutOffOperations;


    public PutVersionOperation(ILogger logger, IStorageService storage,
        IGetVersionsOperation getVersionsOperation,
        IGetLockInfoOperation getLockInfoOperation,
        IGetResourceInfoOperation getResourceOperation,
        IAuthorizationService authorizationService,
        IReadAccessControlList readAccessControlList, IGetOwnerOperation getOwnerOperation,
        ICutOffOperations getCutOffOperations)
        : base(logger, storage)
    {
        _getVersionsOperation = getVersionsOperation;
        _getLockInfoOperation = getLockInfoOperation;
        _getResourceOperation = getResourceOperation;
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
        _getOwnerOperation = getOwnerOperation;
        _getCutOffOperations = getCutOffOperations;
    }

    /// <summary>
    /// Content is captured in a lambda rather than written here, so the write happens only after
    /// every check in PutVersionAsync passes.
    /// </summary>
    Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath,
        string? versionComment, byte[] fileContent)
    {
        return
            PutVersionAsync(currentUser, entryPath, versionComment,
                () => Storage.WriteWorkspaceCopyAsync(entryPath, fileContent));
    }

    Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath,
        string versionComment, string tempFilefullPath)
    {
        return
            PutVersionAsync(currentUser, entryPath, versionComment,
                () => Storage.WriteWorkspaceCopyAsync(entryPath, tempFilefullPath));
    }

    /// <summary>
    /// The privilege depends on the current resource: non-empty content always requires
    /// WriteContent. An empty resource needs only Add when the caller is its owner, so an owner can
    /// fill an empty placeholder without WriteContent. A failed lookup is rethrown.
    /// </summary>
    private async Task<IPrivilege> GetRequiredPrivilegeForChangeAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        IPrivilege task1 = await (await _getResourceOperation.RunAsync(currentUser, entryPath)).Match(async resourceInfo =>
        {
            if (resourceInfo.ContentLength != 0)
            {
                return Privileges.WriteContent;
            }

            UserId owner = await _getOwnerOperation.RunAsync(currentUser, entryPath);
            if (currentUser.IsNameEquals(owner))
            {
                return Privileges.Add;
            }

            return Privileges.WriteContent;
        }, ex => throw ex);
        return task1;
    }

    private async Task<VersionNumber> PutVersionAsync(IUserInfo currentUser, EntryPath entryPath,
        string? versionComment, System.Func<Task> storageJob)
    {
        if (currentUser == null)
        {
            throw new ArgumentNullException(nameof(currentUser));
        }

        if (entryPath == null)
        {
            throw new ArgumentNullException(nameof(entryPath));
        }

        CheckRepoFeature(entryPath);

        // The check receives the server's local current time, not UTC.
        await this._getCutOffOperations.CheckForCutOffAsync(entryPath, DateTime.Now);

        ILockInfo lockInfo = await _getLockInfoOperation.RunAsync(currentUser, entryPath);
        // A missing lock stops the write with PreconditionFailed; a version can only be put on a
        // locked resource.
        if (lockInfo == null)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceMustBeLockedInSourceRepository,
                Resources.ResourceNotLocked);
        }

        // Holding any lock is not enough; the lock's user name must match the caller.
        if (!currentUser.IsNameEquals(lockInfo.UserName))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceLockedBySomeoneElse,
                Resources.ResourceLockedBySomeoneElse);
        }

        // Authorization comes after the lock checks but before the storage job, so a denied caller
        // leaves storage untouched.
        await CheckAuthorization(currentUser, entryPath);

        await storageJob();

        // For a checkout lock the content stays as a workspace copy and VersionNumber.Empty is
        // returned instead of a published number.
        if (lockInfo.ForCheckOut)
        {
            return VersionNumber.Empty;
        }

        return await PublishWorkingCopyAsync(currentUser, entryPath, versionComment);
    }

    private async Task<VersionNumber> PublishWorkingCopyAsync(IUserInfo currentUser, EntryPath entryPath,
        string? versionComment)
    {
        VersionNumber lastVersionNumber = VersionNumber.Empty;
        // The list is sorted by version number, so its last value holds the highest existing
        // version; with no versions lastVersionNumber stays Empty.
        SortedList<VersionNumber, IVersionInfo> versionInfos = await _getVersionsOperation.RunAsync(currentUser, entryPath);
        if (versionInfos.Count > 0)
        {
            lastVersionNumber = versionInfos.Values[versionInfos.Values.Count - 1].VersionNumber;
        }

        // Unlike the privilege lookup, this uses InternalRunAsync, which takes no user.
        VersionNumber task1 = await (await _getResourceOperation.InternalRunAsync(entryPath)).Match(async resourceInfo =>
        {
            // This is true when the resource is still empty and its single version is First or
            // Empty. That version is then published with updateVersion false.
            bool isInitialEmptyVersion = resourceInfo.ContentLength == 0 && (versionInfos.Count == 1) &&
                              (lastVersionNumber == VersionNumber.First || lastVersionNumber == VersionNumber.Empty);
            // With no prior versions the new number is First; otherwise the highest existing
            // number gets its revision incremented.
            VersionNumber newVersionNumber = lastVersionNumber.IsEmpty() ? VersionNumber.First : lastVersionNumber.IncrementRevision();
            await Storage.PublishWorkspaceCopyAsync(entryPath, newVersionNumber, currentUser.UserId(), versionComment,
                string.Empty, updateVersion: !isInitialEmptyVersion);
            return newVersionNumber;
        }, ex => throw ex);
        return task1;
    }

    private async Task CheckAuthorization(IUserInfo currentUser, EntryPath entryPath)
    {
        IPrivilege requiredPrivilege = await GetRequiredPrivilegeForChangeAsync(currentUser, entryPath);
        // The EntryPath converts implicitly to the ResourcePath that the authorization service
        // expects.
        ResourcePath resourcePath1 = entryPath;
        // The owner lookup and the ACL reader are passed as callbacks, so the authorization
        // service fetches them only if it needs them.
        if (!await _authorizationService.HasRightAsync(currentUser, resourcePath1, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, requiredPrivilege))
        {
            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForWriteContent);
        }
    }

    private void CheckRepoFeature(EntryPath entryPath)
    {
        // Support is checked on the path's root, so it is decided per repository, not per
        // resource.
        if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.History))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ChildDocumentCannotBeCreatedInSomeRepository,
                Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
    }
}
