/*
 * Creates a new document under a container path, with content taken either from an in-memory byte
 * array or from a temporary file on disk. Both public entry points wrap their storage write in a
 * delegate and pass it to one shared private method. That method checks, in order, that the
 * repository supports version control, that the parent exists, that the caller holds the
 * ModifyClass right, and that the name is valid. It then handles an existing entry at the target,
 * runs the write, sets the description and owner properties, and returns the freshly read resource
 * info.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.HelperLibrary;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    using Properties = Obroren.Base.Properties;

    public sealed class PutNewOperation : ResourceOperation, IPutNewOperation
    {
        #region ctor
        private readonly IAuthorizationService _authorizationService;
        private readonly IDeleteOperation _deleteOperation;
        private readonly IResourceExistsOperation _resourceExistsOperation;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceOperation _getResourceOperation;

        public PutNewOperation(ILogger logger, IStorageService storage,
            IAuthorizationService authorizationService, IDeleteOperation deleteOperation, IResourceExistsOperation resourceExistsOperation, 
            IReadAccessControlList readAccessControlList, IGetResourceOperation getResourceOperation) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _deleteOperation = deleteOperation;
            _resourceExistsOperation = resourceExistsOperation;
            _readAccessControlList = readAccessControlList;
            _getResourceOperation = getResourceOperation;
        }
        #endregion

        #region IPutNewOperation
        /// <summary>
        /// The byte-array overload writes the content straight to the entry path that the shared
        /// method computes.
        /// </summary>
        async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, byte[] fileContent,
            string documentName, bool overWrite, string desc, string versionComment) =>
            await RunAsync(currentUser, parentPath, async (entryPath) => await Storage.CreateFileAsync(entryPath, fileContent),
                documentName, overWrite, desc, versionComment);

        /// <summary>
        /// The temp-file overload copies the file into storage and then removes the temporary file.
        /// </summary>
        async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, string tempFilefullPath,
            string documentName, bool overWrite, string desc, string versionComment) =>
            await RunAsync(currentUser, parentPath, async (entryPath) => await StoreJobAsync(entryPath, tempFilefullPath),
                documentName, overWrite, desc, versionComment);

        /// <summary>
        /// The delete runs only after CreateFileAsync completes, so if the create throws, the
        /// temporary file is left on disk.
        /// </summary>
        private async Task StoreJobAsync(EntryPath entryPath, string tempFileFullPath)
        {
            await Storage.CreateFileAsync(entryPath, tempFileFullPath);
            await AppIO.SafeDeleteFileAsync(tempFileFullPath);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The storage write arrives as a delegate that takes the entry path. Nothing is written
        /// until every check has passed and the path has been built from the parent and the
        /// document name.
        /// </summary>
        private async Task<IResourceInfo> RunAsync(IUserInfo currentUser, ContainerPath parentPath, Func<EntryPath, Task> storageJob,
            string documentName, bool overWrite, string desc, string versionComment)
        {
            try
            {
                // validate input
                if (!Storage.IsRepositorySupport(parentPath, RepositoryFeature.VersionControl))
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed,AppErrorCode.ChildDocumentCannotBeCreatedInSomeRepository, Properties.Resources.ChildDocumentCannotBeCreatedInThisResourceType);

                // check container exists
                var existResult = await _resourceExistsOperation.RunAsync(currentUser, parentPath);
                if (!existResult)
                    throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.ParentResourceNotFound, Properties.Resources.TargetFolderCannotbeFound);

                // check rights
                if (!await _authorizationService.HasRightAsync(currentUser, parentPath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, UserAction.ModifyClass))
                    throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForAddOnTarget);

                // validte file name
                if (!RuleHelper.IsValidFileName(documentName, out var messages))
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.InvalidResourceName, messages);

                // generate entry path
                var entryPath = parentPath.AppendEntryName(documentName);
                // A second existence query targets the new entry itself rather than its parent,
                // and decides whether the entry may be created, replaced or refused.
                var exist = await _resourceExistsOperation.RunAsync(currentUser, (ResourcePath)entryPath);
                // MayCreate proceeds directly, and Exist proceeds only when overwriting was
                // requested. Every other result, including Exist without overWrite, fails with
                // Conflict.
                switch (exist)
                {
                    // add new
                    case ExistResult.MayCreate:
                        break;

                    // exist and over write
                    case ExistResult.Exist when overWrite:
                        // The existing resource is read first so that the delete uses its stored
                        // Path. If the read fails, its exception is rethrown and nothing is
                        // deleted or written.
                        await (await _getResourceOperation.RunAsync(currentUser, entryPath)).MatchAsync(
                            async (resourceInfo) => await _deleteOperation.RunAsync(currentUser, resourceInfo.Path, default),
                            (ex) => throw ex);
                        break;

                    // exist but cannot over write
                    default:
                        throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.ResourceAlreadyExist, Properties.Resources.ResourceAlreadyExists);
                }

                // store data in storage
                await storageJob(entryPath);

                // update properties
                if (!string.IsNullOrEmpty(desc))
                    await Storage.SetPropertyValueAsync(entryPath, PropertyNames.Description, desc);

                // The caller is recorded as owner on every successful put, after the optional
                // description. The description is skipped when it is null or empty.
                await Storage.SetPropertyValueAsync(entryPath, PropertyNames.Owner, currentUser.UserId());

                // get resource info
                return (await _getResourceOperation.RunAsync(entryPath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                // ObrorenException passes through unchanged to keep its status and error code.
                // Any other exception is wrapped with FilePutError as the message and the original
                // as the inner exception.
                throw;
            }
            catch (Exception ex)
            {
                // Wrapping keeps the original failure reachable as the inner exception, while
                // callers see a single put-error message.
                throw new Exception(Properties.Resources.FilePutError, ex);
            }
        }
        #endregion
    }
}
