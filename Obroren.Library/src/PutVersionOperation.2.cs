/*
 * Writes new content as the next version of an existing entry, from either a byte array or a
 * temporary file, through a shared method that takes the write as a delegate. The entry's
 * repository must support version control, locking and workspaces. A cut-off check runs, then the
 * required right is chosen from the entry's state, and the caller must hold the lock. After the
 * workspace copy is written, a checkout lock ends the call with an empty version number. Otherwise
 * the next number is derived from the last listed version and the workspace copy is published
 * under it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    using Properties = Obroren.Base.Properties;

    public sealed class PutVersionOperation : ResourceOperation, IPutVersionOperation
    {
        #region ctor
        private readonly IGetVersionsOperation _getVersionsOperation;
        private readonly IGetLockInfoOperation _getLockInfoOperation;
        private readonly IGetResourceOperation _getResourceOperation;
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetOwnerOperation _getOwnerOperation;
        private readonly ICutOffOperations _cutOffOperations;

        public PutVersionOperation(ILogger logger, IStorageService storage,
            IGetVersionsOperation getVersionsOperation, IGetLockInfoOperation getLockInfoOperation, IGetResourceOperation getResourceOperation, 
            IAuthorizationService authorizationService, IReadAccessControlList readAccessControlList, IGetOwnerOperation getOwnerOperation, ICutOffOperations cutOffOperations) : base(logger, storage)
        {
            _getVersionsOperation = getVersionsOperation;
            _getLockInfoOperation = getLockInfoOperation;
            _getResourceOperation = getResourceOperation;
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
            _getOwnerOperation = getOwnerOperation;
            _cutOffOperations = cutOffOperations;
        }
        #endregion

        #region IPutVersionOperation
        Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath, string versionComment, byte[] fileContent) =>
            PutVersionAsync(currentUser, entryPath, versionComment, async () => await Storage.WriteWorkspaceCopyAsync(entryPath, fileContent));


        Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath, string versionComment, string tempFilefullPath) =>
            PutVersionAsync(currentUser, entryPath, versionComment, async () => await Storage.WriteWorkspaceCopyAsync(entryPath,tempFilefullPath));
        #endregion

        #region Private methods
        /// <summary>
        /// Chooses which right the change needs. Only the owner writing to a resource with zero
        /// content length gets AgreeEntryVersionContent; every other case needs AddEntryVersion. A
        /// failed resource read rethrows its exception.
        /// </summary>
        private async Task<UserAction> GetRequiredUserActionForChangeAsync(IUserInfo currentUser, EntryPath entryPath)
        {
            // get resource
            var resource = await _getResourceOperation.RunAsync(currentUser, entryPath);

            return await resource.Match(
                async (resourceInfo) =>
                {
                    // The owner lookup happens only for empty content, so non-empty resources skip
                    // that extra call.
                    if (resourceInfo.ContentLength == 0)
                    {
                        var resourceOwner = await _getOwnerOperation.RunAsync(currentUser, entryPath);
                        if (currentUser.IsNameEquals(resourceOwner))
                            return UserAction.AgreeEntryVersionContent;
                    }

                    return UserAction.AddEntryVersion;
                },
                (ex) => throw ex);
        } 

        private async Task<VersionNumber> PutVersionAsync(IUserInfo currentUser, EntryPath entryPath, string versionComment, Func<Task> storageJob)
        {
            // validation
            if (currentUser == null)
                throw new ArgumentNullException(nameof(currentUser));

            if (entryPath == null)
                throw new ArgumentNullException(nameof(entryPath));

            // All three features are required together.
            if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.VersionControl) || !Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.Lock) || !Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.Workspace))
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    AppErrorCode.ChildDocumentCannotBeCreatedInSomeRepository,
                    Properties.Resources.ChildDocumentCannotBeCreatedInThisResourceType);

            // The cut-off check uses local time and runs before the rights and lock checks.
            await _cutOffOperations.CheckForCutOffAsync(entryPath, DateTime.Now);

            // user action for check
            var action = await GetRequiredUserActionForChangeAsync(currentUser, entryPath);
            // The action passed here comes from the entry's current content and owner, so the same
            // caller may need different rights on different entries.
            if (!await _authorizationService.HasRightAsync(currentUser, entryPath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, action))
            {
                throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForWriteContent);
            }

            // get lock info
            var lockInfo = await _getLockInfoOperation.RunAsync(currentUser, entryPath);
            // Writing requires an existing lock. Without one the call fails before any content is
            // stored.
            if (lockInfo == null)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceMustBeLockedInSourceRepository,
                    Properties.Resources.ResourceNotLocked);

            // The lock must belong to the caller by name; a lock held by another user is refused
            // with PreconditionFailed.
            if (!currentUser.IsNameEquals(lockInfo.UserName))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceLockedBySomeoneElse,
                    Properties.Resources.ResourceLockedBySomeoneElse);

            // store
            await storageJob();

            // check if CheckOut lock
            if (lockInfo.ForCheckOut)
            {
                // Under a checkout lock the content stays in the workspace unpublished, and the
                // caller receives VersionNumber.Empty instead of a new number.
                return VersionNumber.Empty;
            }

            // get last version

            // get version list
            var lastVersionNumber = VersionNumber.Empty;
            // The last element of Values is taken as the latest version. When the list is empty,
            // the number stays Empty.
            var versionInfos = await _getVersionsOperation.RunAsync(currentUser, entryPath);
            if (versionInfos.Count > 0)
                lastVersionNumber = versionInfos.Values[versionInfos.Values.Count - 1].VersionNumber;

            // get resource info
            return await (await _getResourceOperation.RunAsync(entryPath)).Match(
                async (resourceInfo) =>
                {
                    // check for reset list
                    var reset = resourceInfo.ContentLength == 0 && versionInfos.Count == 1 &&
                                (lastVersionNumber == VersionNumber.First ||
                                lastVersionNumber == VersionNumber.Empty);

                    // generate new version number
                    var newVersionNumber = lastVersionNumber.IsEmpty()
                        ? VersionNumber.First
                        : lastVersionNumber.IncrementRevision();

                    // The final argument is the negation of reset. Reset is true only for
                    // zero-length content with exactly one listed version numbered First or Empty.
                    // For example, with no versions listed, Count is 0, so reset is false and the
                    // new number is First.
                    await Storage.PublishWorkspaceCopyAsync(
                        entryPath,
                        newVersionNumber,
                        currentUser.UserId(),
                        versionComment,
                        string.Empty,
                        !reset);

                    // The number returned is the one just passed to PublishWorkspaceCopyAsync.
                    return newVersionNumber;
                },
                (ex) => throw ex);
        }
        #endregion
    }
}
