/*
 * Serves a WebDAV front end by turning each of its calls into an operation on the repository
 * service that owns the target path, then converting the answer back into DAV types. The
 * constructor stores four collaborators and reads the built-in admin role once from the service
 * for "/"; every field is read-only afterwards, so instances hold no state that changes between
 * requests. Most members follow one sequence: build the user from the principal, convert the DAV
 * path, pick the service by that path, run the operation, convert the result. Uploads are gated by
 * the setting store before anything is written. Listings and search add the preview types cached
 * for each entry's id and version.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Obroren.WebDAV.Abstractions;
using DepthType = Obroren.WebDAV.Abstractions.DepthType;
using ExistResult = Obroren.WebDAV.Abstractions.ExistResult;

namespace Obroren.DAV
{
    /// <summary>
    /// Adapter from the WebDAV interface to the repository services. Each method converts the DAV
    /// path to a repository path and picks the repo service by that path. It then runs the matching
    /// operation for the user built from the ClaimsPrincipal and maps a ObrorenException to a DAV
    /// exception.
    /// </summary>
    public class ObrorenDAV : IDAVImplementor
    {
        /// <summary>
        /// Source of the upload switch used by the two store methods and of the startup temp
        /// location handed to copy, move and restore.
        /// </summary>
        private readonly ISettingStore settingStore;
        /// <summary>
        /// Resolves the repository service responsible for a given path; nearly every operation in
        /// this class is reached through it, and it also lists the existing repositories.
        /// </summary>
        private readonly IRepoServiceContainer repoServiceContainer;
        /// <summary>
        /// Preview cache keyed by resource id and version number: IsExists gives the list of
        /// preview type names present, and ReadAsync returns the bytes of one of them.
        /// </summary>
        private readonly IPreviewCacheStorage previewCacheStorage;
        /// <summary>
        /// Admin role URI read once in the constructor. The ACL methods use it to convert incoming
        /// entries and to flag entries for that principal as protected.
        /// </summary>
        private readonly string _builtInAdminRole;
        /// <summary>
        /// Maps a file extension to a MIME type. Only MimeLookUp uses it.
        /// </summary>
        private readonly IMimeTypes mimeTypes;

        /// <summary>
        /// Fixed server name reported to the DAV layer for every request.
        /// </summary>
        string IDAVImplementor.ServerName => "OBROREN";

        /// <summary>
        /// Both header properties return null, so this class supplies no value for the Allow and
        /// Public headers.
        /// </summary>
        string? IDAVImplementor.AllowHeader => null;

        string? IDAVImplementor.PublicHeader => null;
  
        /// <summary>
        /// Forwards to the private property at the end of the class, which exposes the value cached
        /// in the constructor.
        /// </summary>
        string? IDAVImplementor.BuildInAdminRole => this.BuildInAdminRole;

        /// <summary>
        /// Explicit interface member that delegates to the private helper, so the DAV layer and the
        /// copy and move methods read the temp location from the same setting.
        /// </summary>
        string IDAVImplementor.GetTempFileLocation()
        {
            return this.GetTempFileLocation();
        }

        public ObrorenDAV(IRepoServiceContainer repoServiceContainer,
            IPreviewCacheStorage previewCacheStorage,
            ISettingStore settingStore,
            IMimeTypes mimeTypes)
        {
            this.repoServiceContainer = repoServiceContainer;
            this.previewCacheStorage = previewCacheStorage;
            this.settingStore = settingStore;
            this.mimeTypes = mimeTypes;
            // Resolving the service for "/" here means the root must be resolvable when this
            // object is built; otherwise the constructor itself throws. AdminRoleURI is cast to
            // string so the field can be compared with plain strings later.
            this._builtInAdminRole = (string)repoServiceContainer
                .GetRepoService(new ContainerPath("/"))
                .SecurityService
                .BuiltInRole
                .AdminRoleURI;
        }

        /// <summary>
        /// Collections get an empty string. For an entry, the path is wrapped as an EntryPath, and
        /// only the extension of that path is passed to the MIME table.
        /// </summary>
        string IDAVImplementor.MimeLookUp(IDavResourcePath resourcePath)
        {
            return resourcePath.IsCollectionPath ?
                string.Empty : mimeTypes.GetMimeType(new EntryPath(resourcePath.Value).GetExtension());
        }

        /// <summary>
        /// Returns the string produced by the repository's check-in operation unchanged, and passes
        /// the token so the operation can observe cancellation.
        /// </summary>
        async Task<string> IDAVImplementor.CheckInResource(ClaimsPrincipal principal, IDavEntryPath davEntryPath, CancellationToken cancellationToken)
        {
            try
            {
                // The user is built inside the try, but only ObrorenException is caught. Any other
                // exception from building the user or converting the path reaches the caller
                // unchanged.
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var obrorenPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                return await repoServiceContainer
                    .GetRepoService(obrorenPath)
                    .CheckInOperation
                    .RunAsync(currentUser, obrorenPath, cancellationToken);
            }
            catch (ObrorenException e)
            {
                // Converts the repository error into its DAV counterpart and throws that instead,
                // so callers only ever see DAV exceptions for repository failures.
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Produces the version path reported by the repository's check-out operation.
        /// </summary>
        async Task<string> IDAVImplementor.CheckOutResource(ClaimsPrincipal principal, IDavEntryPath davEntryPath, CancellationToken cancellationToken)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var obrorenPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                
                var locateVersionPath= await repoServiceContainer
                        .GetRepoService(obrorenPath)
                        .CheckOutOperation
                        .RunAsync(currentUser, obrorenPath, cancellationToken);
                    
                // The checkout has already been applied in the repository by this point. If
                // cancellation was requested meanwhile, OperationCanceledException is thrown and
                // the version path is not returned. That exception is not a ObrorenException, so
                // it passes through the catch below unchanged.
                if (cancellationToken.IsCancellationRequested)
                    cancellationToken.ThrowIfCancellationRequested();
                return locateVersionPath;
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// The copy runs on the service of the source path. Options are converted together with the
        /// current user's id, and the configured temp location is passed for staging data. No
        /// cancellation token is involved.
        /// </summary>
        async Task<IDavResourceInfo> IDAVImplementor.CopyDirectoryAsync(ClaimsPrincipal principal, IDavCollectionPath davSourcePath, IDavCollectionPath davTargetPath, string targetResourceName, IResourceCopyOptions davCopyOptions)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var sourceServerPath = ConversionsToObrorenType.ToObrorenType(davSourcePath);
                var targetServerPath = ConversionsToObrorenType.ToObrorenType(davTargetPath);
                var copiedContainer = await this.repoServiceContainer
                    .GetRepoService(sourceServerPath)
                    .CopyOperation
                    .RunAsync(
                        currentUser,
                        sourceServerPath, 
                        targetServerPath, 
                        targetResourceName, 
                        ConversionsToObrorenType.ToObrorenType(davCopyOptions, currentUser.UserId()),
                        this.GetTempFileLocation());
                // Converts the copied container's info into the DAV resource info returned to the
                // client.
                return copiedContainer.ToDavType();
            }
            catch (ObrorenException e)
            {
                // Unlike the other methods, this one builds the DAVException directly from the
                // HTTP status, the numeric application error code and the message, and keeps the
                // original exception as the inner one.
                throw new DAVException(e.HttpStatusCode, (int)e.AppErrorCode, e.Message, e);
            }
        }

        /// <summary>
        /// Same flow as the directory copy, except that the source is an entry path and the options
        /// are converted before the service is looked up.
        /// </summary>
        async Task<IDavResourceInfo> IDAVImplementor.CopyFileAsync(ClaimsPrincipal principal, IDavEntryPath davSourcePath, IDavCollectionPath davTargetPath, string targetResourceName, IResourceCopyOptions davCopyOptions)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var sourceObrorenPath = ConversionsToObrorenType.ToObrorenType(davSourcePath);
                var targetObrorenPath = ConversionsToObrorenType.ToObrorenType(davTargetPath);
                var copyOptions = ConversionsToObrorenType.ToObrorenType(davCopyOptions, currentUser.UserId());
                    
                var copiedResource = await this.repoServiceContainer
                    .GetRepoService(sourceObrorenPath)
                    .CopyOperation
                    .RunAsync(
                        currentUser,
                        sourceObrorenPath,
                        targetObrorenPath,
                        targetResourceName,
                        copyOptions,
                        GetTempFileLocation());

                return copiedResource.ToDavType();
            }
            catch (ObrorenException e)
            {
                // Converts the repository error with the extension-style call and throws the
                // resulting DAV exception.
                throw e.ToDavType();
            }
        }

        /// <summary>
        /// Deletes the resource through the owning service and passes the request's cancellation
        /// token through.
        /// </summary>
        async Task IDAVImplementor.DeleteResourceAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath, CancellationToken cancellationToken)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                
                await repoServiceContainer.GetRepoService(resourcePath).DeleteOperation
                    .RunAsync(currentUser, resourcePath, cancellationToken);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// This overload takes no principal, so no user is built and the exists check runs without
        /// one. The repository's result is converted to the DAV ExistResult.
        /// </summary>
        async Task<ExistResult> IDAVImplementor.ResourceExistsAsync(IDavResourcePath davResourcePath)
        {
            try
            {
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return (await repoServiceContainer
                        .GetRepoService(resourcePath)
                        .ResourceExistsOperation
                        .RunAsync(resourcePath)).ToDavType();
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Reads resource info for the user and returns it as a Result, so a missing or unreadable
        /// resource is reported as a value rather than an exception.
        /// </summary>
        async Task<Result<IDavResourceInfo>> IDAVImplementor.GetResourceInfoAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var result = await repoServiceContainer.GetRepoService(resourcePath).GetResourceOperation
                    .RunAsync(currentUser, resourcePath);

                // A failed Result from the repository becomes a failed DAV Result, not an
                // exception. Only a ObrorenException thrown by the call is rethrown. Preview
                // types are attached only on success.
                return result.Match(
                    resourceInfo =>
                    {
                        var davResourceInfo = resourceInfo.ToDavType();
                        // For a collection this sets PreviewTypes to null; for an entry it sets
                        // the preview types cached for its id and current version.
                        davResourceInfo.PreviewTypes = GetPreviewTypes(resourceInfo);
                        return Result<IDavResourceInfo>.Ok(davResourceInfo);
                    },
                    ex => Result<IDavResourceInfo>.Fail(ex.ToDavType()));
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Same check as the overload without a principal, but the exists operation runs in the
        /// context of the user built from the principal.
        /// </summary>
        async Task<ExistResult> IDAVImplementor.ResourceExistsAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return (await repoServiceContainer.GetRepoService(resourcePath)
                        .ResourceExistsOperation.RunAsync(currentUser, resourcePath)).ToDavType();
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Creates a collection by asking the parent's service to add a child named after the last
        /// segment of the requested path.
        /// </summary>
        async Task IDAVImplementor.CreateCollectionAsync(ClaimsPrincipal principal, IDavCollectionPath davResourcePath)
        {
            try
            {
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var parentResourcePath = resourcePath.ParentPath();
                if (parentResourcePath == null)
                {
                    // A path without a parent is the root. The DAVException thrown here is not a
                    // ObrorenException, so it passes through the catch as it is and surfaces as
                    // PreconditionFailed.
                    throw new DAVException(System.Net.HttpStatusCode.PreconditionFailed,
                        Base.Properties.Resources.RootAlreadyExists);
                }

                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                // When the parent is a repository root, the service is resolved from "/" instead
                // of the parent path. Either way, the operation receives the parent path and the
                // new name.
                await repoServiceContainer
                    .GetRepoService(parentResourcePath.IsRepoRoot() ? new ContainerPath("/") : parentResourcePath)
                    .CreateCollectionOperation.RunAsync(currentUser, parentResourcePath,
                        resourcePath.ResourceName);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }        
        
        /// <summary>
        /// Moves a collection to the target collection under targetName, honouring overWrite, and
        /// returns the converted new path.
        /// </summary>
        async Task<IDavCollectionPath> IDAVImplementor.MoveCollectionAsync(ClaimsPrincipal principal, IDavCollectionPath davSourcePath, IDavCollectionPath davTargetPath, string targetName, bool overWrite)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var sourceResourcePath = ConversionsToObrorenType.ToObrorenType(davSourcePath);
                var targetResourcePath = ConversionsToObrorenType.ToObrorenType(davTargetPath);
                var sourceService = repoServiceContainer.GetRepoService(sourceResourcePath);
                // The target's service is looked up and the result discarded. A ObrorenException
                // raised by that lookup stops the move before it starts. The move itself always
                // runs on the source path's service.
                _ = repoServiceContainer.GetRepoService(targetResourcePath);
                return (await sourceService
                    .MoveOperation
                    .RunAsync(currentUser, sourceResourcePath, targetResourcePath, targetName, overWrite, GetTempFileLocation()))
                        .ToDavType();
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }
        
        /// <summary>
        /// Same flow as MoveCollectionAsync, applied to an entry. The returned entry path is the
        /// location after the move.
        /// </summary>
        async Task<IDavEntryPath> IDAVImplementor.MoveEntryAsync(ClaimsPrincipal principal, IDavEntryPath davSourcePath, IDavCollectionPath davTargetPath,  string targetName, bool overWrite)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var sourceResourcePath = ConversionsToObrorenType.ToObrorenType(davSourcePath);
                var targetResourcePath = ConversionsToObrorenType.ToObrorenType(davTargetPath);
                var sourceService = repoServiceContainer.GetRepoService(sourceResourcePath);
                // As in MoveCollectionAsync, this lookup only checks that the target resolves to a
                // service; the move runs on the source service.
                _ = repoServiceContainer.GetRepoService(targetResourcePath);

                return (await sourceService
                    .MoveOperation
                    .RunAsync(currentUser, sourceResourcePath, targetResourcePath, targetName, overWrite, GetTempFileLocation()))
                        .ToDavType();
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }        
        }

        /// <summary>
        /// The lock info may be null; the null-conditional conversion then returns null, which
        /// tells the DAV layer that no lock is held.
        /// </summary>
        async Task<IDavLockInfo?> IDAVImplementor.GetLockInfoAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var abstractionsLockInfo = await this.repoServiceContainer
                    .GetRepoService(resourcePath)
                    .GetLockInfoOperation
                    .RunAsync(currentUser, resourcePath);
                // Converts only a non-null lock info and passes null through unchanged.
                return abstractionsLockInfo?.ToDavType();
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Requests a lock held under the current user's id as text, with the given timeout in
        /// seconds and the DAV depth converted to the repository's depth type.
        /// </summary>
        async Task IDAVImplementor.LockResourceAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath, int lockTimeOutInSecond, DepthType depthType, CancellationToken cancellationToken)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var lockDepth = ConversionsToObrorenType.ToObrorenType(depthType);
                await repoServiceContainer
                    .GetRepoService(resourcePath)
                    .LockOperation
                    .RunAsync(currentUser, resourcePath, currentUser.UserId().ToString(), false,
                        lockTimeOutInSecond, lockDepth, cancellationToken);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Extends an existing lock identified by existingLockToken for the current user, with a
        /// new timeout in seconds.
        /// </summary>
        async Task IDAVImplementor.RefreshLockAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath, int lockTimeOutInSecond, string existingLockToken)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer
                    .GetRepoService(resourcePath)
                    .RefreshLockOperation
                    .RunAsync(currentUser, resourcePath, currentUser.UserId().ToString(), 
                        lockTimeOutInSecond, existingLockToken);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Stores a new version of an existing entry from a temp file that the caller already
        /// wrote, with the given version comment.
        /// </summary>
        async Task IDAVImplementor.StoreResourceVersionAsync(ClaimsPrincipal principal, IDavEntryPath davEntryPath, string tempFilePath, string versionComment)
        {
            try
            {
                // The upload gate is checked before the user or path is touched. When uploads are
                // disabled, the setting store's report text becomes the message of a
                // PreconditionFailed DAVException, which the catch below does not intercept.
                var (allowUploads, reportText) = settingStore.AllowUploads();
                if (!allowUploads)
                    throw new DAVException(System.Net.HttpStatusCode.PreconditionFailed, reportText);

                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                await repoServiceContainer.GetRepoService(entryPath)
                    .PutVersionOperation
                    .RunAsync(currentUser, entryPath, versionComment, tempFilePath);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Creates a new entry from a temp file in the parent directory of the given path, passing
        /// the overwrite flag, description and version comment. The same upload gate as for new
        /// versions applies.
        /// </summary>
        async Task IDAVImplementor.StoreNewResourceAsync(ClaimsPrincipal principal, IDavEntryPath davEntryPath,
            string tempFilePath, bool overWrite, string description, string versionComment)
        {
            try
            {
                var (allowUploads, reportText) = settingStore.AllowUploads();
                if (!allowUploads)
                    throw new DAVException(System.Net.HttpStatusCode.PreconditionFailed, reportText);

                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                var directoryPath = entryPath.ParentPath();
                // An entry path with no parent is the root. This ObrorenException is thrown
                // inside the try, so the catch below still turns it into a DAV error.
                if (directoryPath == null) 
                    throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Obroren.Base.Properties.Resources.UnsupportedOperationOnRoot);
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                // The resource name is the last segment of the entry path. The service is chosen
                // by the full entry path, while the operation receives the directory and the name
                // separately.
                var resourceName = entryPath.ResourceName();
                
                    
                await repoServiceContainer
                    .GetRepoService(entryPath)
                    .PutNewOperation
                    .RunAsync(currentUser, directoryPath, tempFilePath, resourceName, 
                        overWrite, description, versionComment);
            }
            catch (ObrorenException e)
            {
                throw e.ToDavType();
            }
        }

        /// <summary>
        /// Returns the entry's versions as a SortedList keyed by string, converted from the
        /// repository's version list.
        /// </summary>
        async Task<SortedList<string, IDavVersionInfo>> IDAVImplementor.GetVersionsAsync(ClaimsPrincipal principal,
            IDavEntryPath davEntryPath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                return (await repoServiceContainer.GetRepoService(entryPath)
                    .GetVersionsOperation.RunAsync(currentUser, entryPath)).ToDavType(); 
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Restores a resource. The path kind decides which typed path, ContainerPath or EntryPath,
        /// is rebuilt from the same string value, and the static type of that path picks the
        /// RunAsync overload.
        /// </summary>
        async Task IDAVImplementor.RestoreAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var path = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var service = repoServiceContainer.GetRepoService(path);
                if (path.IsCollectionPath)
                {
                    await service.RestoreOperation.RunAsync(currentUser, new ContainerPath(path.Value),
                        settingStore.StartupSettings.TempLocation);
                }
                else
                {
                    await service.RestoreOperation.RunAsync(currentUser, new EntryPath(path.Value),
                        settingStore.StartupSettings.TempLocation);
                }
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Cancels a checkout of the entry for the current user through the entry's service.
        /// </summary>
        async Task IDAVImplementor.UnCheckoutAsync(ClaimsPrincipal principal, IDavEntryPath davEntryPath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                await repoServiceContainer.GetRepoService(entryPath).UncheckoutOperation.RunAsync(currentUser, entryPath);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Reads the resource before enabling version control. The returned Result is discarded, so
        /// only an exception thrown by that read stops the enable step.
        /// </summary>
        async Task IDAVImplementor.EnableVersionControlAsync(ClaimsPrincipal principal, IDavEntryPath davEntryPath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                var service = repoServiceContainer.GetRepoService(entryPath);
                await service.GetResourceOperation.RunAsync(currentUser, entryPath);
                
                await service.EnableVersionControlOperation.RunAsync(currentUser, entryPath);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }

        }

        /// <summary>
        /// Content is written straight into the caller's response stream. The request parameters
        /// are handed to the content operation unchanged.
        /// </summary>
        async Task IDAVImplementor.GetContentAsync(ClaimsPrincipal principal, IDavEntryPath davEntryPath,
            Dictionary<string, string> getRequestParameters, Stream responseStream)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                await repoServiceContainer.GetRepoService(entryPath).GetContentOperation
                    .GetContentAsync(currentUser, entryPath, getRequestParameters, responseStream);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Returns every metadata set of the resource as a dictionary of name to value
        /// dictionaries, exactly as the metadata operations produce it.
        /// </summary>
        async Task<Dictionary<string, Dictionary<string, object>>> IDAVImplementor.GetMetaAllAsync(
            ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return await repoServiceContainer.GetRepoService(resourcePath).MetaDataOperations
                    .GetAllAsync(currentUser, resourcePath);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Returns the values of a single named metadata set as a dictionary.
        /// </summary>
        async Task<Dictionary<string, object>> IDAVImplementor.GetMetaAsync(ClaimsPrincipal principal,
            IDavResourcePath davResourcePath, string metaName)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return await repoServiceContainer.GetRepoService(resourcePath).MetaDataOperations
                    .GetMetaAsync(currentUser, resourcePath, metaName);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Writes the given values under metaName for the resource through the metadata operations.
        /// </summary>
        async Task IDAVImplementor.SetMetaAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath,
             string metaName, Dictionary<string, object> metaValues)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath).MetaDataOperations
                    .SetMetaAsync(currentUser, resourcePath, metaName, metaValues);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Removes the metadata set called metaName from the resource.
        /// </summary>
        async Task IDAVImplementor.RemoveMetaAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath,
            string metaName)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath).MetaDataOperations
                    .RemoveMetaAsync(currentUser, resourcePath, metaName);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Reads the current user's privileges on the path and exposes each privilege by its Value
        /// string.
        /// </summary>
        async Task<IEnumerable<string>> IDAVImplementor.GetCurrentUserPrivilegeSetAsync(
            ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return (
                    await repoServiceContainer
                        .GetRepoService(resourcePath).ReadAccessControlList
                        .ReadCurrentUserPrivilegeSetAsync(currentUser, resourcePath))
                        .Select(p => p.Value);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Returns the description string from the resource's service for the current user.
        /// </summary>
        async Task<string> IDAVImplementor.GetDescriptionAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return await repoServiceContainer
                    .GetRepoService(resourcePath)
                    .GetDescriptionOperation
                    .RunAsync(currentUser, resourcePath);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// The owner value from the repository is cast to string before it is returned.
        /// </summary>
        async Task<string> IDAVImplementor.GetOwnerAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                return (string) await repoServiceContainer
                    .GetRepoService(resourcePath)
                    .GetOwnerOperation
                    .RunAsync(currentUser, resourcePath);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Streams the child paths of a collection, converting each repository path to a DAV path
        /// as it is produced.
        /// </summary>
        async IAsyncEnumerable<IDavResourcePath> IDAVImplementor.GetSubResourcePathsAsync(
            ClaimsPrincipal principal, IDavCollectionPath davResourcePath, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The try only wraps building the enumerable, because C# does not allow yield return
            // inside a try that has a catch. A ObrorenException raised while the loop below pulls
            // items is not converted to a DAV error.
            IAsyncEnumerable<ResourcePath> subResources;
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var containerPath = ConversionsToObrorenType.ToObrorenType(davResourcePath);

                subResources = this.repoServiceContainer
                    .GetRepoService(containerPath)
                    .GetSubResourcesOperation
                    .GetSubResourcesAsync(currentUser, containerPath, cancellationToken);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }

            await foreach (var resource in subResources)
            {
                // Each item is converted as it arrives, so the whole child list is never held in
                // memory here.
                yield return resource.ToDavType();
            }
        }

        /// <summary>
        /// Full listing of children: ObjectType.All is not matched in the helper's switch, so it
        /// falls to the default branch, which asks for all sub-resources.
        /// </summary>
        IAsyncEnumerable<IDavResourceInfo> IDAVImplementor.GetSubResourceInfosAsync(ClaimsPrincipal principal, IDavCollectionPath davResourcePath, CancellationToken cancellationToken)
        {
            return GetSubResourceInfosAsync(principal, davResourcePath, ObjectType.All, cancellationToken);
        }

        /// <summary>
        /// Collections only: the helper's Container branch asks the service for sub-containers.
        /// </summary>
        IAsyncEnumerable<IDavResourceInfo> IDAVImplementor.GetSubCollectionInfosAsync(ClaimsPrincipal principal, IDavCollectionPath davResourcePath, CancellationToken cancellationToken)
        {
            return GetSubResourceInfosAsync(principal, davResourcePath, ObjectType.Container, cancellationToken);
        }
        
        /// <summary>
        /// Sets or clears the hidden attribute on the resource for the current user.
        /// </summary>
        async Task IDAVImplementor.SetHiddenAttributeAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath,
            bool isHidden)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer
                    .GetRepoService(resourcePath)
                    .SetHiddenAttributeOperation
                    .RunAsync(currentUser, resourcePath, isHidden);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Sets or clears the read-only attribute on the resource for the current user.
        /// </summary>
        async Task IDAVImplementor.SetReadOnlyAttributeAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath,
            bool isReadOnly)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath)
                    .SetReadOnlyAttributeOperation
                    .RunAsync(currentUser, resourcePath, isReadOnly);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Replaces the creation date of the resource with the given value.
        /// </summary>
        async Task IDAVImplementor.SetCreationDateAsync(ClaimsPrincipal principal,
            IDavResourcePath davResourcePath, DateTime newCreationDate)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath).SetCreationDateOperation
                    .RunAsync(currentUser, resourcePath, newCreationDate);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Replaces the resource's description with newDescription.
        /// </summary>
        async Task IDAVImplementor.SetDescriptionAsync(ClaimsPrincipal principal,
            IDavResourcePath davResourcePath, string newDescription)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath)
                    .SetDescriptionOperation
                    .RunAsync(currentUser, resourcePath, newDescription);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Assigns newOwner as the resource's owner through the owning service.
        /// </summary>
        async Task IDAVImplementor.SetOwnerAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath, string newOwner)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath)
                    .SetOwnerOperation
                    .RunAsync(currentUser, resourcePath, newOwner);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Builds the cut-off record from the requested date, the current user's id and the local
        /// time from DateTime.Now. Passing CancellationToken.None means this call cannot be
        /// cancelled.
        /// </summary>
        async Task IDAVImplementor.SetCutOffAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath, DateTime cutOffDate)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath)
                    .CutOffOperations
                    .SetCutOffAsync(currentUser, resourcePath, new CutOffProperty(cutOffDate, currentUser.UserId(), DateTime.Now), CancellationToken.None);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Removes the cut-off from the resource. As with setting it, the call runs with
        /// CancellationToken.None.
        /// </summary>
        async Task IDAVImplementor.RemoveCutOffAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath)
                    .CutOffOperations
                    .RemoveCutOffAsync(currentUser, resourcePath, CancellationToken.None);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }
        
        /// <summary>
        /// The scope path is used only to choose the service. The search operation receives the
        /// converted search parameters and the token, and each hit gets its preview types before it
        /// is yielded.
        /// </summary>
        async IAsyncEnumerable<IDavResourceInfo> IDAVImplementor.SearchAsync(
            ClaimsPrincipal principal, IDavCollectionPath davSearchScope, DavSearchParameters davSearchParameters, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            IAsyncEnumerable<IResourceInfo> searchResults;
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var searchScope = ConversionsToObrorenType.ToObrorenType(davSearchScope);
                searchResults = repoServiceContainer
                    .GetRepoService(searchScope)
                    .SearchOperation
                    .RunAsync(currentUser, davSearchParameters.ToObrorenType(), cancellationToken);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }

            // Results are converted one by one as the search produces them. A ObrorenException
            // raised during this loop is not converted, because it lies outside the try.
            await foreach (var searchResult in searchResults)
            {
                var davResourceInfo = searchResult.ToDavType();
                davResourceInfo.PreviewTypes = GetPreviewTypes(searchResult);
                yield return davResourceInfo;
            }
        }

        /// <summary>
        /// Collections have no previews, so they get null; entries get the names cached for their
        /// id and current version number.
        /// </summary>
        private List<string>? GetPreviewTypes(IResourceInfo resourceInfo)
        {
            if (resourceInfo.IsCollection) return null;
            return previewCacheStorage.IsExists(resourceInfo.Id, resourceInfo.VersionNumber);
        }

        /// <summary>
        /// Releases the lock identified by lockToken and passes the cancellation token through.
        /// </summary>
        async Task IDAVImplementor.UnLockAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath,
            string lockToken, CancellationToken cancellationToken)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                await repoServiceContainer.GetRepoService(resourcePath)
                    .UnlockOperation
                    .RunAsync(currentUser, resourcePath, lockToken, cancellationToken);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Order of checks: parse the version label, read the entry, check the user's privileges,
        /// look for the requested preview type in the cache, then read the bytes. DAVExceptions
        /// raised along the way pass through the catch unchanged.
        /// </summary>
        async Task<byte[]> IDAVImplementor.GetPreviewContent(ClaimsPrincipal principal, IDavEntryPath davEntryPath, string versionLabel,
            string previewType)
        {
            try
            {
                // The label is parsed before anything else, so a label VersionNumber rejects stops
                // the request before any repository call is made.
                var versionNumber = new VersionNumber(versionLabel);
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var entryPath = ConversionsToObrorenType.ToObrorenType(davEntryPath);
                var service = repoServiceContainer.GetRepoService(entryPath);
                // This overload reads the entry without a user; access is checked separately
                // against the privilege set that follows. A failed Result becomes 404
                // DocumentNotFound.
                var entryInfoResult = await service.GetResourceOperation.RunAsync(entryPath);
                if (!entryInfoResult.IsSuccess)
                    throw new DAVException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.DocumentNotFound);
                var entryInfo = entryInfoResult.ValueOrThrow();
                var priv = await service.ReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(currentUser,entryPath);
                bool havepreview=false;
                // Any one of Read, Preview or All grants access. For example, a set holding Write
                // and Preview sets the flag, while a set holding only Write leaves it false and
                // leads to 403.
                foreach (var p in priv)
                {
                    if ((p==Obroren.Base.Privileges.Read)||(p==Obroren.Base.Privileges.Preview)|| (p==Obroren.Base.Privileges.All))
                    {
                        havepreview=true;
                    }
                }
                if (!havepreview)
                    throw new DAVException(System.Net.HttpStatusCode.Forbidden, Obroren.Base.Properties.Resources.AccessForbiddenForPreviewOnResource);

                
                // The cache is queried for the requested version, not the entry's current one, so
                // previews of older versions can be served if they are cached.
                var types=previewCacheStorage.IsExists(entryInfo.Id, versionNumber);
                // An empty list, or a list without the requested type name, both end in 404
                // ResourceHasNotPreview.
                if ((types.Count==0)||(!types.Contains(previewType)))
                {
                    throw new DAVException(System.Net.HttpStatusCode.NotFound,  Obroren.Base.Properties.Resources.ResourceHasNotPreview);
                }
                return await previewCacheStorage.ReadAsync(entryInfo.Id , versionNumber, previewType);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Lists the repositories known to the container. The principal is not used, so the list is
        /// the same for every user.
        /// </summary>
        IEnumerable<string> IDAVImplementor.ExistingRepos(ClaimsPrincipal principal)
        {
            try
            {
                return repoServiceContainer.ExistingRepos();
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Incoming ACEs are converted together with the admin role URI, or an empty string if it
        /// is null, before being written through the resource's service.
        /// </summary>
        async Task IDAVImplementor.SetAccessControlListAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath, IACEData[] accessControlElementList)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var service = repoServiceContainer.GetRepoService(resourcePath);
                var aces = AccessListRequestHelper.ConvertACLRequest(accessControlElementList, 
                    BuildInAdminRole??string.Empty);
                await service.WriteAccessControlList.RunAsync(currentUser, resourcePath, aces);
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Returns the same privilege hierarchy for any user and path, converted to DAV privileges
        /// and wrapped in a completed task.
        /// </summary>
        async Task<IEnumerable<IDavPrivilege>> IDAVImplementor.GetSupportedPrivilegeSet
            (ClaimsPrincipal currentUser, IDavResourcePath resourcePath)
        {
            return await Task.FromResult(SupportedPrivilegeSet.GetHierarchy().ToDavType());
        }

        /// <summary>
        /// Reads every ACL entry related to the path and maps each one to a DAV ACE holding its
        /// principal, resource path, grant flag and privilege value strings.
        /// </summary>
        async Task<IEnumerable<IACE>> IDAVImplementor.GetAccessControlListAsync(ClaimsPrincipal principal, IDavResourcePath davResourcePath)
        {
            try
            {
                var currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var resourcePath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                var adminRoleURI = BuildInAdminRole ?? string.Empty;
                return (await repoServiceContainer
                        .GetRepoService(resourcePath).ReadAccessControlList
                        .ReadAllRelatedAclAsync(currentUser, resourcePath))
                    .Select(ace => new ACE(
                        (string)ace.PrincipalName,
                        ace.ResourcePath.ToDavType(),
                        ace.Granted,
                        ace.Privileges.Select(p => p.Value).ToList())
                        {
                            InvitationList = ace.InvitationList,
                            Propagated = ace.PropagateToSubElements,
                            ProtectedAce = ace.ProtectedAce || ace.PrincipalName == adminRoleURI
                        });
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }
        }

        /// <summary>
        /// Shared listing helper. Selecting the service and starting the enumeration sit in the
        /// try, which cannot hold a yield; the loop then reads the info of each path and attaches
        /// its preview types.
        /// </summary>
        private async IAsyncEnumerable<IDavResourceInfo> GetSubResourceInfosAsync(
            ClaimsPrincipal principal, IDavCollectionPath davResourcePath, ObjectType objectType, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            IAsyncEnumerable<ResourcePath> resources;
            IUserInfo currentUser;
            IDCServices service;
            try
            {
                currentUser = UserInfo.CreateFromClaimsPrincipal(principal);
                var containerPath = ConversionsToObrorenType.ToObrorenType(davResourcePath);
                service = repoServiceContainer.GetRepoService(containerPath);
                // Container asks for sub-containers, Entry for sub-entries, and any other value,
                // including All, for every sub-resource.
                resources = objectType switch
                    {
                        ObjectType.Container => service.GetSubResourcesOperation.GetSubContainersAsync(
                            currentUser, containerPath, cancellationToken),
                        ObjectType.Entry => service.GetSubResourcesOperation.GetSubEntriesAsync(currentUser,
                            containerPath, cancellationToken),
                        _ => service.GetSubResourcesOperation.GetSubResourcesAsync(currentUser, containerPath,
                            cancellationToken),
                    };
            }
            catch (ObrorenException e)
            {
                throw ConversionsToDavType.ToDavType(e);
            }

            await foreach (var resourcePath in resources)
            {
                // The check runs before each item. Once cancellation is requested, the listing
                // ends quietly without an exception, and items already yielded stay with the
                // caller.
                if (cancellationToken.IsCancellationRequested) yield break;
                IResourceInfo? resourceInfo;
                // This try holds only the awaited info read, not a yield, so a ObrorenException
                // for one item can still be mapped to a DAV error.
                try
                {
                    // One info read per child path, so a listing of n children makes n extra
                    // service calls through the service resolved for the parent.
                    var getInfoResult = await service.GetResourceOperation.RunAsync(currentUser, resourcePath);
                    resourceInfo = getInfoResult.IsSuccess ? getInfoResult.ValueOrThrow() : null;
                }
                catch (ObrorenException e)
                {
                    throw e.ToDavType();
                }
                // A path whose info read returns a failed Result is left out of the listing rather
                // than failing it. Only a thrown ObrorenException aborts the enumeration.
                if (resourceInfo == null) continue;
                var davResourceInfo = resourceInfo.ToDavType();
                davResourceInfo.PreviewTypes = GetPreviewTypes(resourceInfo);
                yield return davResourceInfo;
            }
        }

        /// <summary>
        /// Reads the temp location from the startup settings on each call, so every copy, move and
        /// interface query uses the current setting.
        /// </summary>
        private string GetTempFileLocation()
        {
            return this.settingStore.StartupSettings.TempLocation;
        }

        /// <summary>
        /// Nullable view of the admin role cached in the constructor; callers in this class fall
        /// back to an empty string with ??.
        /// </summary>
        private string? BuildInAdminRole => this._builtInAdminRole;
    }
}
