/*
 * Creates a new document under a container, either from an in-memory byte array or from a
 * temporary file. A series of checks runs before anything is written. Both interface overloads
 * lead into one private RunAsync and differ only in the storage job they pass, which receives the
 * final entry path. RunAsync checks the repository feature, the parent's existence, the Add
 * privilege and the file name. It then deletes or rejects a same-named entry, runs the job,
 * records the description and owner, and returns the freshly loaded resource info.
 */
using System;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using Obroren.Types;
using Obroren.Common;
using Obroren.Base;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Obroren.Functional;
using Obroren.HelperLibrary;
using Obroren.Storage.Abstractions;

namespace Obroren.Library.DataLayer.Operations
{
    using Properties = Obroren.Base.Properties;

    public sealed class PutNewOperation : ResourceOperation, IPutNewOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IDeleteOperation _deleteOperation;
        private readonly IResourceExistsOperation _resourceExistsOperation;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceInfoOperation _getResourceOperation;
        public PutNewOperation(
            ILogger logger,
            IStorageService storage,
            IAuthorizationService authorizationService,
            IDeleteOperation deleteOperation,
            IResourceExistsOperation resourceExistsOperation,
            IReadAccessControlList readAccessControlList,
            IGetResourceInfoOperation getResourceOperation) : base(logger, storage)
        {
            this._authorizationService = authorizationService;
            this._deleteOperation = deleteOperation;
            this._resourceExistsOperation = resourceExistsOperation;
            this._readAccessControlList = readAccessControlList;
            this._getResourceOperation = getResourceOperation;
        }

        /// <summary>
        /// The lambda captures the byte array, and the write happens only once RunAsync has worked
        /// out the full path.
        /// </summary>
        async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, byte[] fileContent, string documentName, bool overWrite, string desc, string versionComment)
        {
            return await this.RunAsync(currentUser, parentPath, async entryPath =>
            {
                await this.Storage.CreateFileAsync(entryPath, fileContent);
            }, documentName, overWrite, desc, versionComment);
        }

        async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, string tempFilefullPath, string documentName, bool overWrite, string desc, string versionComment)
        {
            return await this.RunAsync(currentUser, parentPath, async entryPath =>
            {
                await this.StoreJobAsync(entryPath, tempFilefullPath);                
            }, documentName, overWrite, desc, versionComment);
        }

        /// <summary>
        /// The temporary file is deleted only after CreateFileAsync completes, so if creation
        /// throws, the deletion is skipped and the file stays.
        /// </summary>
        private async Task StoreJobAsync(EntryPath entryPath, string tempFileFullPath)
        {
            await this.Storage.CreateFileAsync(entryPath, tempFileFullPath);

            await AppIO.SafeDeleteFileAsync(tempFileFullPath);
        }

        private async Task<IResourceInfo> RunAsync(IUserInfo currentUser, ContainerPath parentPath, Func<EntryPath, Task> storageJob, string documentName, bool overWrite, string desc, string versionComment)
        {            
            try
            {
                // 1. 부모인지 확인
                if (!this.Storage.IsRepositorySupport(parentPath, RepositoryFeature.CanAdd))
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.Missing_Something,
                        Properties.Resources.ChildDocumentCannotBeCreatedInThisResourceType);
                
                // 2. 부모 존재 확인
                if (!await this._resourceExistsOperation.RunAsync(currentUser, parentPath))
                    throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.Resource_NotFound,
                        Properties.Resources.TargetFolderCannotbeFound);

                // 3. 부모에 대한 Add 권한 검사
                if (!await this._authorizationService.HasRightAsync(currentUser, parentPath, this.GetOwnerAsync,
                this._readAccessControlList.ReadResourceAclAsync, Privileges.Add))
                    throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForAddOnTarget);

                // 4. 파일이름으로서의 규칙 검사
                if (!RuleHelper.IsValidFileName(documentName, out var message))
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.InvalidResourceName, message);                

                // 5. 완전한 도큐먼트 경로 계산
                var fullPath = parentPath.AppendEntryName(documentName);

                // Exist Check
                var existResult = await this._resourceExistsOperation.RunAsync(currentUser, fullPath);
                // No resource means continue. A same-named entry with overWrite set means the old
                // one is deleted first. Any other ExistResult, including a same-named entry
                // without overWrite, gives 409.
                switch(existResult)
                {
                    case ExistResult.None:
                        break;

                    case ExistResult.EntryWithSameName when overWrite:
                        // The existing entry is fetched with the caller's identity and deleted at
                        // the path it reports. A failed lookup rethrows its exception, which the
                        // outer catch passes through only if it is an ObrorenException.
                        await (await this._getResourceOperation.RunAsync(currentUser, fullPath))
                            .MatchAsync(
                                    async fileInfo =>
                                    {
                                        await this._deleteOperation.RunAsync(currentUser, fileInfo.Path, default);
                                    }
                                    , ex =>
                                    {
                                        throw ex;
                                    });
                        break;

                    default:
                        throw new ObrorenException(HttpStatusCode.Conflict, AppErrorCode.ResourceAlreadyExist,
                            Properties.Resources.ResourceAlreadyExists);
                }
                

                // 신규 파일인 경우
                await storageJob(fullPath);

               
                // The description property is written only when desc is non-empty, so an empty
                // string leaves it unset.
                if(desc.Length > 0)
                    await this.Storage.SetPropertyValueAsync(fullPath, PropertyNames.Description, desc);

                // Owner is recorded as the creating user's id after the content is stored and
                // before the resource is reloaded.
                await this.Storage.SetPropertyValueAsync(fullPath, PropertyNames.Owner, currentUser.UserId());

                // reload resource detail
                return (await this._getResourceOperation.InternalRunAsync(fullPath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                // 또 다른 ObrorenException이 던져진 경우임.
                throw;
            }
            catch (Exception ex)
            {
                // Unlike the property operations, unexpected failures here become a plain
                // Exception rather than a ObrorenException. The original error is kept as the
                // inner exception.
                throw new Exception(Properties.Resources.FilePutError, ex);
            }

        }
    }
}
