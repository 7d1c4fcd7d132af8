/*
 * Presents many mounted storage back ends as one path tree behind IStorageService. A dictionary
 * maps each mount path to its back end, and "/" is held by a RootStorage that is handed the list
 * of the other mounts after every mount or unmount. Most interface methods take the root of the
 * given path via GetRoot, cut it off with GetStorageRelativePath, call the matching back end, and
 * put the root back in front of any paths it returns. Copies and moves inside one root are
 * delegated; across roots they are rebuilt through package export and import with temp files.
 * Property reads pass through a five-second sliding memory cache that each property or meta write
 * clears for its key.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using PlugInHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Threading.Tasks;

namespace Obroren.Storage.ServiceContainer
{
    // Using singleton scope in Container for StorageServiceContainer as we need to keep track of all mounted storages 
    public class StorageServiceContainer : IStorageService
    {
        /// <summary>
        /// Mount path to back end. Lookups lowercase the key first; "/" is added in the
        /// constructor, the others come from StorageOptions.Path, and DeleteRepo removes keys of
        /// the form slash, name, slash.
        /// </summary>
        private readonly Dictionary<string, IStorageService> _storageServices;
        /// <summary>
        /// Data folder whose non-dot subfolders are the file-system repositories; it is assigned
        /// late in the constructor, which is why CreateRepoWithFileSystem and DeleteRepo check it
        /// for null.
        /// </summary>
        private readonly DirectoryInfo _rootRepoPath;
        private readonly DirectoryInfo _tempDirectory;
        /// <summary>
        /// Folder searched for IStorageService plug-ins: the plug-ins location plus a subfolder
        /// named IStorageService.
        /// </summary>
        private readonly string _storagePluginsLocation;
        /// <summary>
        /// Holds property reads under keys made of the lowercased resource path, a colon and the
        /// property name.
        /// </summary>
        private readonly IMemoryCache _cache;
        private readonly ILogger<StorageServiceContainer> _logger;

        /// <summary>
        /// Lock kinds that LockPath writes into its log text.
        /// </summary>
        private enum ObjectLock
        {
            ForRead = 0,
            ForWrite = 1,
            ForReadWrite = 2
        }

        /// <summary>
        /// When the two roots match, ignoring case, the owning back end copies on its own;
        /// otherwise data is carried from one back end to another. A collection source becomes a
        /// new folder named targetName under the target collection and is copied level by level; an
        /// entry source goes through an exported package into targetName in the target collection.
        /// Example: a folder under mount A copied to a collection under mount B as y ends up as
        /// folder y on mount B.
        /// </summary>
        async Task IStorageService.CopyAsync(
            ResourcePath sourcePath,
            ContainerPath targetCollectionPath,
            string targetName,
            CopyOptions copyOptions,
            string tempLocation)
        {
            // GetRoot gives the mount path that owns each path; comparing the two roots decides
            // whether a single back end can do the copy.
            var sourceRootPath = sourcePath.GetRoot();
            var targetRootPath = targetCollectionPath.GetRoot();

            var sourceRelatiePath = GetStorageRelativePath(sourcePath, sourceRootPath);
            var targetRelativePath = GetStorageRelativePath(targetCollectionPath, targetRootPath);
            if (sourceRootPath.Value.Equals(targetRootPath.Value, StringComparison.OrdinalIgnoreCase))
            {

                //  Source and target are under the samee storage richt now support it
                await GetStorageService(sourceRootPath).CopyAsync(
                    sourceRelatiePath,
                    targetRelativePath,
                    targetName,
                    copyOptions, tempLocation);
            }
            else
            {
                // The relative source path is rewrapped as ContainerPath or EntryPath because the
                // cross-storage helpers take the narrower types.
                if (sourcePath.IsCollectionPath)
                {
                    // Recursively Copy the folder items.

                    await CrossStorageFolderCopyAsyncRecursive(
                        tempLocation,
                        sourceRootPath,
                        new ContainerPath(sourceRelatiePath.Value),
                        targetRootPath,
                        targetRelativePath.AppendCollectionName(targetName),
                        copyOptions);
                }
                else
                {

                    //  Copy the file
                    await CrossStorageFileCopyAsync(
                        tempLocation,
                        sourceRootPath,
                        new EntryPath(sourceRelatiePath.Value),
                        targetRootPath,
                        targetRelativePath,
                        targetName,
                        copyOptions);
                }
            }
        }

        /// <summary>
        /// Copies one folder level between back ends and then recurses: first the folder's own
        /// package, then each entry under it, then each subfolder, whose target is
        /// relativeTargetPath plus the subfolder's name. Every step awaits the one before, so
        /// copies run one at a time in that order. Both relative paths are inside their mounts;
        /// sourceRootPath and targetRootPath only pick the back ends.
        /// </summary>
        private async Task CrossStorageFolderCopyAsyncRecursive(
            string tempLocation,
            ContainerPath sourceRootPath,
            ContainerPath relativeSourcePath,
            ContainerPath targetRootPath,
            ContainerPath relativeTargetPath,
            CopyOptions copyOptions)
        {
            // The try covers folder data, entries and subfolders, so an error from any package
            // helper, listing call or deeper level reaches the catch blocks below.
            try
            {
                if (targetRootPath.Value == "/")
                {
                    // When the target root is "/", the folder is created there as a new repository
                    // and from here on treated as a storage root of its own, with "/" as the path
                    // inside it, so the folder's properties and every later
                    // GetStorageService(targetRootPath) call for files and subfolders go to it.
                    await GetStorageService(targetRootPath).CreateCollectionAsync(relativeTargetPath);
                    targetRootPath = relativeTargetPath;
                    relativeTargetPath = new ContainerPath("/");
                }

                // Copy folder.
                await CrossStorageFolderCopyAsync(
                    sourceRootPath,
                    relativeSourcePath,
                    targetRootPath,
                    relativeTargetPath,
                    copyOptions);
                // copy Entries.
                var subEntries = await GetStorageService(sourceRootPath).GetSubEntriesAsync(relativeSourcePath);

                // Entry paths returned by the source back end are already relative to its mount,
                // so they go straight into the file copy, each keeping its own name.
                foreach (var entry in subEntries)
                {
                    await CrossStorageFileCopyAsync(
                        tempLocation,
                        sourceRootPath,
                        entry,
                        targetRootPath,
                        relativeTargetPath,
                        entry.ResourceName(),
                        copyOptions);
                }

                // Subfolders are listed only after all entries at this level are copied.
                var subContainers = await GetStorageService(sourceRootPath).GetSubCollectionsAsync(relativeSourcePath);

                foreach (var subContainer in subContainers)
                {
                    // Recursion depth follows the depth of the source tree; a failure at any level
                    // stops the rest of the walk and surfaces through the catch blocks.
                    await CrossStorageFolderCopyAsyncRecursive(
                        tempLocation,
                        sourceRootPath,
                        subContainer,
                        targetRootPath,
                        relativeTargetPath.AppendCollectionName(subContainer.ResourceName()),
                        copyOptions);
                }

                return;
            }
            catch (ObrorenException)
            {
                // ObrorenException passes through untouched. Any other exception is replaced by a
                // 500 carrying only its message.
                throw;
            }
            catch (Exception ex)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, ex.Message);
            }
            finally
            {
                // Forces a full collection once this level ends, whether it succeeded or threw;
                // this runs at every recursion level.
                GC.Collect();
            }
        }

        /// <summary>
        /// Copies one entry between back ends: the source back end's entry is exported into a
        /// DocumentPackage under tempLocation, imported into the target back end at
        /// relativeTargetPath plus targetName, and then the file path of each item in
        /// VersionTempFiles is deleted. The deletes come only after ImportAsync returns, since the
        /// package handed to it lists these files.
        /// </summary>
        private async Task CrossStorageFileCopyAsync(
         string tempLocation,
         ContainerPath sourceRootPath,
         EntryPath relativeSourcePath,
         ContainerPath targetRootPath,
         ContainerPath relativeTargetPath,
         string targetName,
         CopyOptions copyOptions)
        {
            try
            {
                var package = await DocumentPackage.ExportAsync(
                tempLocation,
                GetStorageService(sourceRootPath),
                relativeSourcePath,
                copyOptions);

                // Import this target

                var targetEntryPath = relativeTargetPath.AppendEntryName(targetName);
                await DocumentPackage.ImportAsync(
                    GetStorageService(targetRootPath),
                    package,
                    targetEntryPath);
                // Forces a collection after the import and before the temp files are deleted.
                GC.Collect();
                foreach (var tempFileItem in package.VersionTempFiles)
                {
                    File.Delete(tempFileItem.Value);
                }
                return;
            }
            catch (ObrorenException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, ex.Message);
            }

        }

        /// <summary>
        /// Copies only a folder's own data, not its contents: FolderPackage exports it from the
        /// source back end with copyOptions and imports it at relativeTargetPath in the target back
        /// end. Error wrapping matches the other cross-storage helpers.
        /// </summary>
        private async Task CrossStorageFolderCopyAsync(
            ContainerPath sourceRootPath,
            ContainerPath relativeSourcePath,
            ContainerPath targetRootPath,
            ContainerPath relativeTargetPath,
            CopyOptions copyOptions)
        {
            try
            {
                var folderPackage = await FolderPackage.ExportAsync(
                    GetStorageService(sourceRootPath),
                    relativeSourcePath,
                    copyOptions);

                await FolderPackage.ImportAsync(
                GetStorageService(targetRootPath),
                folderPackage, relativeTargetPath);
            }
            catch (ObrorenException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, ex.Message);
            }

        }

        /// <summary>
        /// The back end returns the new child relative to its mount, so MergeWithRoot puts the root
        /// in front before the path goes back to the caller.
        /// </summary>
        async Task<ContainerPath> IStorageService.CreateAutoNamedCollectionAsync(ContainerPath parentPath)
        {
            var rootPath = parentPath.GetRoot();
            var childPath = await GetStorageService(rootPath)
                .CreateAutoNamedCollectionAsync(GetStorageRelativePath(parentPath, rootPath));

            return MergeWithRoot(rootPath, childPath);
        }

        /// <summary>
        /// The root is taken from the parent rather than from the collection itself, so a new
        /// top-level folder resolves through the root of its parent. A path with no parent is the
        /// root itself, which already exists, so it gets 412.
        /// </summary>
        async Task IStorageService.CreateCollectionAsync(ContainerPath containerPath)
        {
            var parentPath = containerPath.ParentPath();
            if (parentPath == null)
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.RootAlreadyExists);
            }
            var rootPath = parentPath.GetRoot();
            var relativePath = GetStorageRelativePath(containerPath, rootPath);

            await GetStorageService(rootPath).CreateCollectionAsync(relativePath);
        }

        /// <summary>
        /// The three CreateFileAsync overloads route the same way and differ only in where the
        /// content comes from: a temp file path, a byte array, or none.
        /// </summary>
        async Task IStorageService.CreateFileAsync(EntryPath resourcePath, string tempFilePath)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).CreateFileAsync(GetStorageRelativePath(resourcePath, rootPath), tempFilePath);

        }

        async Task IStorageService.CreateFileAsync(EntryPath resourcePath, byte[] content)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).CreateFileAsync(GetStorageRelativePath(resourcePath, rootPath), content);

        }

        async Task IStorageService.CreateFileAsync(EntryPath resourcePath)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).CreateFileAsync(GetStorageRelativePath(resourcePath, rootPath));
        }

        /// <summary>
        /// As with creation, the root comes from the parent path; the root itself has no parent and
        /// is refused with 412. The recursive flag goes through unchanged.
        /// </summary>
        async Task IStorageService.DeleteCollectionAsync(ContainerPath containerPath, bool recursive)
        {
            var parentPath = containerPath.ParentPath();
            if (parentPath == null)
            {
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    Resources.RootFolderCannotbeDeleted);
            }
            var rootPath = parentPath.GetRoot();
            var relativePath = GetStorageRelativePath(containerPath, rootPath);

            await GetStorageService(rootPath).DeleteCollectionAsync(relativePath, recursive);
        }

        /// <summary>
        /// Routes to the entry's mount; GetStorageService throws 404 if that root is not mounted.
        /// </summary>
        async Task IStorageService.DeleteFileAsync(EntryPath resourcePath)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).DeleteFileAsync(GetStorageRelativePath(resourcePath, rootPath));

        }

        /// <summary>
        /// Unlike most methods here, an unmounted root yields NotFound instead of the 404 exception
        /// GetStorageService would raise.
        /// </summary>
        async Task<ExistResult> IStorageService.IsExistsAsync(ResourcePath resourcePath)
        {
            var rootPath = resourcePath.GetRoot();
            if (IsStorageServiceExists(rootPath) == true)
            {
                return await GetStorageService(rootPath)
                   .IsExistsAsync(GetStorageRelativePath(resourcePath, rootPath));
            }
            return ExistResult.NotFound;
        }

        /// <summary>
        /// An unmounted root reads as false rather than throwing.
        /// </summary>
        async Task<bool> IStorageService.IsCollectionExistsAsync(ContainerPath containerPath)
        {
            var rootPath = containerPath.GetRoot();
            if (IsStorageServiceExists(rootPath))
            {
                return await GetStorageService(rootPath)
                   .IsCollectionExistsAsync(GetStorageRelativePath(containerPath, rootPath));
            }
            return false;

        }

        /// <summary>
        /// Same rule as IsCollectionExistsAsync, for entries.
        /// </summary>
        async Task<bool> IStorageService.IsEntryExistsAsync(EntryPath entryPath)
        {
            var rootPath = entryPath.GetRoot();
            if (IsStorageServiceExists(rootPath))
            {
                return await GetStorageService(rootPath)
                   .IsEntryExistsAsync(GetStorageRelativePath(entryPath, rootPath));
            }
            return false;
        }

        /// <summary>
        /// Streams the back end's items lazily; each relative path loses its first character and
        /// gets the root value in front, keeping its collection or entry type. The token goes to
        /// the back end and, through EnumeratorCancellation, also picks up a token given via
        /// WithCancellation.
        /// </summary>
        async IAsyncEnumerable<ResourcePath> IStorageService.EnumerateSubItemsAsync(ContainerPath containerPath, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken)
        {
            var rootPath = containerPath.GetRoot();
            await foreach (var item in GetStorageService(rootPath).EnumerateSubItemsAsync(
                GetStorageRelativePath(containerPath, rootPath), cancellationToken))
            {
                yield return item.IsCollectionPath ?
                    new ContainerPath(rootPath.Value + item.Value.Substring(1)) : new EntryPath(rootPath.Value + item.Value.Substring(1));
            }
        }

        /// <summary>
        /// Same prefixing as EnumerateSubItemsAsync, for collections only.
        /// </summary>
        async IAsyncEnumerable<ContainerPath> IStorageService.EnumerateSubCollectionsAsync(ContainerPath containerPath, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken)
        {
            var rootPath = containerPath.GetRoot();
            await foreach (var container in GetStorageService(rootPath).EnumerateSubCollectionsAsync
                (GetStorageRelativePath(containerPath, rootPath), cancellationToken))
            {
                yield return new ContainerPath(rootPath.Value + container.Value.Substring(1));
            }
        }

        /// <summary>
        /// Entries only, each with the root in front of its relative path minus its first
        /// character.
        /// </summary>
        async IAsyncEnumerable<EntryPath> IStorageService.EnumerateSubEntriesAsync(ContainerPath containerPath, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken)
        {
            var rootPath = containerPath.GetRoot();
            await foreach (var entry in GetStorageService(rootPath).EnumerateSubEntriesAsync
                (GetStorageRelativePath(containerPath, rootPath), cancellationToken))
            {
                yield return new EntryPath(rootPath + entry.Value.Substring(1));
            }
        }

        /// <summary>
        /// Reads the whole list from the back end, then rebuilds every item under the root; the
        /// cast to ResourcePath gives both arms of the conditional one type.
        /// </summary>
        async Task<IList<ResourcePath>> IStorageService.GetSubItemsAsync(ContainerPath containerPath)
        {
            var rootPath = containerPath.GetRoot();
            var subItems = await GetStorageService(rootPath)
                .GetSubItemsAsync(GetStorageRelativePath(containerPath, rootPath));

            return subItems.Select(resourcePath =>
                resourcePath.IsCollectionPath ?
                    (ResourcePath)new ContainerPath(rootPath.Value + resourcePath.Value.Substring(1)) :
                    new EntryPath(rootPath.Value + resourcePath.Value.Substring(1)))
                .ToList();
        }

        /// <summary>
        /// Collections only, rebuilt under the root the same way.
        /// </summary>
        async Task<IList<ContainerPath>> IStorageService.GetSubCollectionsAsync(ContainerPath containerPath)
        {
            var rootPath = containerPath.GetRoot();
            var subContainers = await GetStorageService(rootPath)
                .GetSubCollectionsAsync(GetStorageRelativePath(containerPath, rootPath));

            return subContainers.Select(subContainer =>
                new ContainerPath(rootPath.Value + subContainer.Value.Substring(1)))
                .ToList();
        }

        /// <summary>
        /// Entries only, rebuilt under the root the same way.
        /// </summary>
        async Task<IList<EntryPath>> IStorageService.GetSubEntriesAsync(ContainerPath containerPath)
        {
            var rootPath = containerPath.GetRoot();
            var subEntries = await GetStorageService(rootPath)
                .GetSubEntriesAsync(GetStorageRelativePath(containerPath, rootPath));

            return subEntries.Select(entryPath =>
                new EntryPath(rootPath.Value + entryPath.Value.Substring(1)))
                .ToList();
        }

        /// <summary>
        /// No error escapes: a missing mount, a throwing back end and a failed Result all come back
        /// as Result.Fail. On success a non-empty path is rebuilt under the root and every other
        /// field is copied into a new ResourceInfo; an info with an empty path is returned as the
        /// back end gave it.
        /// </summary>
        async Task<Result<IResourceInfo>> IStorageService.GetResourceInfoAsync(ResourcePath resourcePath)
        {
            try
            {
                var rootPath = resourcePath.GetRoot();
                var result = await GetStorageService(rootPath)
                    .GetResourceInfoAsync(GetStorageRelativePath(resourcePath, rootPath));

                // Match maps both arms into a new Result; only the success arm changes anything.
                return result.Match(
                    (resourceInfo) =>
                    {
                        if (!resourceInfo.Path.IsEmpty())
                        {
                            var id = resourceInfo.Id;
                            var relativeResourcePath = resourceInfo.IsCollection ?
                            (ResourcePath)new ContainerPath(rootPath.Value + resourceInfo.Path.Value.Substring(1)) :
                            new EntryPath(rootPath.Value + resourceInfo.Path.Value.Substring(1));


                            var resourceInfoToReturn = new ResourceInfo(
                                         id,
                                         relativeResourcePath,
                                         resourceInfo.CreationDate,
                                         resourceInfo.LastWriteDate,
                                         resourceInfo.IsHidden,
                                         resourceInfo.IsReadOnly,
                                         resourceInfo.ContentLength,
                                         resourceInfo.ContentCheckSum,
                                          resourceInfo.ETag,
                                          resourceInfo.VersionNumber);
                            return Result<IResourceInfo>.Ok(resourceInfoToReturn);
                        }
                        return Result<IResourceInfo>.Ok(resourceInfo);
                    },
                    (ex) =>
                    {
                        return Result<IResourceInfo>.Fail(ex);
                    });
            }
            catch (Exception ex)
            {
                return Result<IResourceInfo>.Fail(ex);
            }
        }

        /// <summary>
        /// Feature checks go to the mount that owns the path, passing that root path.
        /// ResourceExchange is judged by the parent's root instead, so the root itself, which has
        /// no parent, always answers false for it.
        /// </summary>
        bool IStorageService.IsRepositorySupport(ContainerPath containerPath, RepositoryFeature feature)
        {
            ContainerPath rootPath;

            if (feature == RepositoryFeature.ResourceExchange)
            {
                var parentPath = containerPath.ParentPath();
                if (parentPath == null)
                {
                    return false;
                }
                 rootPath = parentPath.GetRoot();

                return GetStorageService(rootPath).IsRepositorySupport(rootPath, feature);
            }

            rootPath = containerPath.GetRoot();

            return GetStorageService(rootPath).IsRepositorySupport(rootPath, feature);
        }

        /// <summary>
        /// Same-root moves are delegated. Across roots a move is a copy with default CopyOptions
        /// followed by deleting the source, recursively for collections. The delete is reached only
        /// when the copy finished without throwing, so a failed copy leaves the source in place.
        /// </summary>
        async Task IStorageService.MoveAsync(
            ResourcePath sourcePath,
            ContainerPath targetCollectionPath,
            string targetName,
            string tempLocation)
        {
            var sourceRootPath = sourcePath.GetRoot();
            var targetRootPath = targetCollectionPath.GetRoot();
            var sourceRelatiePath = GetStorageRelativePath(sourcePath, sourceRootPath);
            var targetRelativePath = GetStorageRelativePath(targetCollectionPath, targetRootPath);


            if (sourceRootPath.Value.Equals(targetRootPath.Value, StringComparison.OrdinalIgnoreCase))
            {
                //  Source and target are under the samee storage richt now support it
                await GetStorageService(sourceRootPath).MoveAsync(
                    GetStorageRelativePath(sourcePath, sourceRootPath),
                    GetStorageRelativePath(targetCollectionPath, targetRootPath),
                    targetName, tempLocation);
            }
            else
            {
                if (sourcePath.IsCollectionPath)
                {

                    // The relative source path is wrapped once as a ContainerPath so the copy and
                    // the delete use the same value.
                    var sourceContainerPath = new ContainerPath(sourceRelatiePath.Value);

                    // Copy recursively
                    await CrossStorageFolderCopyAsyncRecursive(
                        tempLocation,
                        sourceRootPath,
                        sourceContainerPath,
                        targetRootPath,
                        targetRelativePath.AppendCollectionName(targetName),
                        new CopyOptions());

                    // Now do a recusrive to delete all the sub entroites.
                    await GetStorageService(sourceRootPath).DeleteCollectionAsync(sourceContainerPath, true);
                }
                else
                {
                    // Do a file copy.
                    var sourceEntryPath = new EntryPath(sourceRelatiePath.Value);
                    await CrossStorageFileCopyAsync(tempLocation, sourceRootPath, sourceEntryPath,
                        targetRootPath, targetRelativePath, targetName, new CopyOptions());


                    await GetStorageService(sourceRootPath).DeleteFileAsync(sourceEntryPath);
                }
            }
        }

        /// <summary>
        /// Routes the ranged, optionally versioned read to the owning mount; startByte and endByte
        /// are passed on without checks here.
        /// </summary>
        async Task<byte[]> IStorageService.ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte)
        {
            try
            {
                var rootPath = resourcePath.GetRoot();
                var bytes = await GetStorageService(rootPath).ReadResourceContentAsync(GetStorageRelativePath(resourcePath, rootPath),
                   versionNumber, startByte, endByte);

                return bytes;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same read, written into the caller's stream instead of returned as an array.
        /// </summary>
        async Task IStorageService.ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte, Stream stream)
        {
            try
            {
                var rootPath = resourcePath.GetRoot();
                await GetStorageService(rootPath)
                    .ReadResourceContentAsync(
                        GetStorageRelativePath(resourcePath, rootPath),
                        versionNumber, startByte, endByte, stream);

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the same key as the property getters, so a write drops any cached read for that
        /// path and name. Only the path is lowercased, so the name part of the key keeps its case.
        /// </summary>
        private void RemoveCache(Types.ResourcePath resourcePath, string propertyName)
        {
            _cache.Remove(resourcePath.Value.ToLowerInvariant() + ":" + propertyName);
        }

        /// <summary>
        /// The cache entry is cleared after the back end write returns; if the write throws, the
        /// entry stays until it expires.
        /// </summary>
        async Task IStorageService.SetPropertyValueAsync(
            ResourcePath resourcePath,
            string propertyName,
            string value)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).
                SetPropertyValueAsync(GetStorageRelativePath(resourcePath, rootPath), propertyName, value);

            RemoveCache(resourcePath, propertyName);
        }

        async Task IStorageService.SetPropertyValuesAsync(
            ResourcePath resourcePath,
            string propertyName,
            IList<string> values)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).
                 SetPropertyValuesAsync(GetStorageRelativePath(resourcePath, rootPath), propertyName, values);
            RemoveCache(resourcePath, propertyName);
        }

        async Task IStorageService.SetPropertyKeyValueCollectionAsync(
            ResourcePath resourcePath,
            string propertyName,
            Dictionary<string, object> values)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).
                 SetPropertyKeyValueCollectionAsync(GetStorageRelativePath(resourcePath, rootPath), propertyName, values);
            RemoveCache(resourcePath, propertyName);
        }

        /// <summary>
        /// Meta writes clear the property cache key built from metaName.
        /// </summary>
        async Task IStorageService.SetMetaAsync(
            ResourcePath resourcePath,
            string metaName,
            Dictionary<string, object> metaValues)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).
             SetMetaAsync(GetStorageRelativePath(resourcePath, rootPath), metaName, metaValues);
            RemoveCache(resourcePath, metaName);
        }

        async Task IStorageService.RemovePropertyAsync(
            ResourcePath resourcePath,
            string propertyName)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).RemovePropertyAsync(
                GetStorageRelativePath(resourcePath, rootPath), propertyName);
            RemoveCache(resourcePath, propertyName);

        }

        /// <summary>
        /// Cache-aside read: a hit returns the cached string; a miss asks the back end, turns null
        /// into an empty string and caches that, so missing properties are cached too. The expiry
        /// slides: each hit restarts the five seconds, so a key read every second stays cached
        /// until a write clears it.
        /// </summary>
        async Task<string> IStorageService.GetPropertyValueAsync(
            ResourcePath resourcePath,
            string propertyName)
        {
            var cacheKey = resourcePath.Value.ToLowerInvariant() + ":" + propertyName;
            if (!_cache.TryGetValue(cacheKey, out string? returnValue))
            {
                var rootPath = resourcePath.GetRoot();
                returnValue = await GetStorageService(rootPath).GetPropertyValueAsync(
                 GetStorageRelativePath(resourcePath, rootPath), propertyName);

                if (returnValue == null)
                {
                    returnValue = string.Empty;
                }

                _cache.Set(cacheKey, returnValue, new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromSeconds(5)));
            }

            return returnValue ?? string.Empty; ;
        }

        /// <summary>
        /// Same cache scheme for multi-value properties; the list object returned by the back end
        /// is stored as is, so later hits hand out that same instance.
        /// </summary>
        async Task<IList<string>> IStorageService.GetPropertyValuesAsync(
            ResourcePath resourcePath,
            string propertyName)
        {
            var cacheKey = resourcePath.Value.ToLowerInvariant() + ":" + propertyName;
            if (!_cache.TryGetValue(cacheKey, out IList<string>? returnValue))
            {
                var rootPath = resourcePath.GetRoot();
                returnValue = await GetStorageService(rootPath).GetPropertyValuesAsync(
                 GetStorageRelativePath(resourcePath, rootPath), propertyName);

                _cache.Set(cacheKey, returnValue, new MemoryCacheEntryOptions { SlidingExpiration = TimeSpan.FromSeconds(5) });
            }

            return returnValue;
        }

        /// <summary>
        /// Meta reads skip the cache.
        /// </summary>
        async Task<Dictionary<string, Dictionary<string, object>>> IStorageService.GetAllMetaAsync(
            ResourcePath resourcePath)
        {
            var rootPath = resourcePath.GetRoot();
            return await GetStorageService(rootPath).GetAllMetaAsync(GetStorageRelativePath(resourcePath, rootPath));
        }

        async Task<Dictionary<string, object>> IStorageService.GetMetaAsync(
            ResourcePath resourcePath,
            string metaName)
        {
            var rootPath = resourcePath.GetRoot();
            return await GetStorageService(rootPath).GetMetaAsync(
                  GetStorageRelativePath(resourcePath, rootPath), metaName);
        }

        async Task<Dictionary<string, object>> IStorageService.GetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName)
        {
            var rootPath = resourcePath.GetRoot();
            return await GetStorageService(rootPath).GetPropertyKeyValueCollectionAsync(
               GetStorageRelativePath(resourcePath, rootPath), propertyName);
        }

        /// <summary>
        /// The date, read-only and hidden setters route to the mount and leave the cache alone.
        /// </summary>
        async Task IStorageService.SetCreationDateAsync(
            ResourcePath resourcePath,
            DateTime creationDate)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).SetCreationDateAsync(
                GetStorageRelativePath(resourcePath, rootPath), creationDate);
        }

        async Task IStorageService.SetReadOnlyAsync(
            ResourcePath resourcePath,
            bool value)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).SetReadOnlyAsync(
                GetStorageRelativePath(resourcePath, rootPath), value);
        }

        async Task IStorageService.SetHiddenAsync(
            ResourcePath resourcePath,
            bool value)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).SetHiddenAsync(
                GetStorageRelativePath(resourcePath, rootPath), value);
        }

        /// <summary>
        /// Does nothing; this container gets its setup through the constructor.
        /// </summary>
        public void InitilizeStorage(ILogger logger, Dictionary<string, object> storageSettings)
        {
        }

        /// <summary>
        /// Order matters: the root storage must be mounted at "/" before any other mount, because
        /// MountStorage ends in UpdateRootStoragePaths, which looks up "/". The root storage
        /// receives CreateRepoWithFileSystem and DeleteRepo as callbacks and its settings from
        /// CreateRootSettings. Repositories found on disk are mounted in name order; a mount that
        /// throws stops the constructor, while a missing plug-in is only logged.
        /// </summary>
        public StorageServiceContainer(IStartupSettings startupSettings, IMemoryCache cache, ILogger<StorageServiceContainer> logger)
        {
            var rootRepoPath = new DirectoryInfo(startupSettings.DataLocation);
            var tempFilesLocation = new DirectoryInfo(startupSettings.TempLocation);
            _cache = cache;
            _logger = logger;

            _logger.LogInformation("Starting storage service");

            // Example: plug-ins location /plugins gives /plugins/IStorageService where the
            // separator is '/'.
            _storagePluginsLocation = startupSettings.PlugInsLocation + Path.DirectorySeparatorChar
                + nameof(IStorageService);
            _tempDirectory = tempFilesLocation;

            // Init root storage
            _storageServices = new Dictionary<string, IStorageService>();
            IStorageService rootStorage = new RootStorage(
                Guid.NewGuid(),
                CreateRepoWithFileSystem,
                DeleteRepo);
            rootStorage.InitilizeStorage(logger, CreateRootSettings(rootRepoPath));
            _storageServices.Add("/", rootStorage);

            _logger.LogInformation("Mounted : / ");

            // _rootRepoPath is set only here, after the root storage is initialised.
            _rootRepoPath = rootRepoPath;
            //Scan for existing repos
            _rootRepoPath.Refresh();

            // Each non-dot subfolder name, lowercased and sorted, becomes StorageOptions read from
            // that repository's stored options.
            var storageList = _rootRepoPath.GetDirectories()
                .Select(repoDirectory => repoDirectory.Name.ToLowerInvariant())
                .Where(repoName => !repoName.StartsWith(".", StringComparison.Ordinal))
                .OrderBy(repoName => repoName)
                .Select(repoName => StorageHelper.GetStoreOptions(this._rootRepoPath, repoName))
                .ToList();

            // These mounts run before the well-known check below, so a well-known repository
            // already on disk keeps its stored options.
            foreach (var storage in storageList)
            {
                MountStorage(storage);
            }

            // The well-known repositories (trash, res, schemas) are made with their own options
            // when missing, the same way as CreateRepoWithFileSystem makes a new one.
            foreach (var options in new[] { StorageOptions.GetTrashRepoConfiguration(), StorageOptions.GetResRepoConfiguration(), StorageOptions.GetSchemaRepoConfiguration() }
                         .Where(o => !_storageServices.ContainsKey(o.Path)))
            {
                // Trim('/') strips slashes at both ends, so a path of slash, trash, slash gives
                // the folder name trash.
                var repoName = options.Path.Trim('/');
                options.Storage.Settings["[DefaultStorePath]"] = Path.Combine(_rootRepoPath.FullName, repoName);
                // The folder and stored options are written only when the mount succeeds, so a
                // failed plug-in lookup leaves no folder behind.
                if (MountStorage(options).IsSuccess)
                {
                    _rootRepoPath.CreateSubdirectory(repoName);
                    StorageHelper.WriteStoreOptions(_rootRepoPath, repoName, options);
                }
            }

        }

        /// <summary>
        /// Settings for the root storage: the data folder's full path as a string under directory,
        /// the DirectoryInfo object itself under [DefaultStorePath], and features as the fixed
        /// numbers joined with commas into one string.
        /// </summary>
        private static Dictionary<string, object> CreateRootSettings(DirectoryInfo rootRepoPath)
        {
            var buffer = string.Join(",", new[] { 1, 8, 9, 17, 21, 20, 26 }.Select(i => i.ToString()));

            return new Dictionary<string, object>
            {
                {"directory",rootRepoPath.FullName},
                {"[DefaultStorePath]",rootRepoPath},
                {"features", buffer }

            };
        }

        /// <summary>
        /// Removes a mount, ignoring a path that is not mounted, and refreshes the root's list of
        /// mounts. Empty paths and "/" are refused with 500, so the root storage cannot be removed
        /// here. Returns true whenever it does not throw; the key is used as given, without
        /// lowercasing.
        /// </summary>
        private bool UnMountStorage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "Empty root path in storage declaration.");
            }
            if (path == "/")
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "Root storage cannot be in declaration.");
            }

            if (_storageServices.ContainsKey(path))
            {
                _storageServices.Remove(path);
            }

            UpdateRootStoragePaths();

            return true;
        }

        /// <summary>
        /// Loads the plug-in named by FactoryName from the plug-ins folder, refuses a path that is
        /// already mounted, initialises the plug-in with the options' settings, adds it and
        /// refreshes the root's mount list. A missing plug-in or a duplicate path logs an error and
        /// returns a failed Result; any exception while loading or initialising is rethrown wrapped
        /// with the path and factory name.
        /// </summary>
        private Result MountStorage(StorageOptions storageOptions)
        {
            // Empty paths and "/" are thrown as ObrorenException outside the try, so they are not
            // wrapped below.
            if (string.IsNullOrEmpty(storageOptions.Path))
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "Empty root path in storage declaration.");
            }
            if (storageOptions.Path == "/")
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "Root storage cannot be in declaration.");
            }


            try
            {
                var storage = PlugInHelper.MefHelper.GetPlugInInstance<IStorageService>(
                        _storagePluginsLocation, typeof(IStorageService), storageOptions.Storage.FactoryName);
                if (storage == null)
                {
                    var errorMessage = "Unable to mount storage: " + storageOptions.Path + " . Error - Storage following storage plug-in cannot be found: " + storageOptions.Storage.FactoryName;
                    _logger.LogError(errorMessage);
                    return Result.Fail(new Exception(errorMessage));
                }

                // The duplicate check runs after the plug-in is loaded but before
                // InitilizeStorage, so a duplicate instance is never initialised or added.
                if (_storageServices.ContainsKey(storageOptions.Path))
                {
                    var errorMessage = "Unable to mount storage : " + storageOptions.Path + ". Error - Already mounted";
                    _logger.LogError(errorMessage);
                    return Result.Fail(new Exception(errorMessage));
                }

                storage.InitilizeStorage(_logger, storageOptions.Storage.Settings);
                _storageServices.Add(storageOptions.Path, storage);

                // Must follow the Add so the root storage sees the new mount.
                this.UpdateRootStoragePaths();

                _logger.LogInformation("Mounted: " + storageOptions.Path + " using Plug-in: " + storageOptions.Storage.FactoryName);

                return Result.Ok();
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to mount storage: {storageOptions.Path} using plug-in {storageOptions.Storage.FactoryName}, Exception:", ex);
            }

        }

        /// <summary>
        /// Same lowercased lookup as GetStorageService, without the throw.
        /// </summary>
        internal bool IsStorageServiceExists(ContainerPath rootPath)
        {
            var checkPath = rootPath.Value.ToLowerInvariant();
            return _storageServices.ContainsKey(checkPath);
        }

        /// <summary>
        /// Makes a new id and logs it with the lock kind, thread, path and action; no record of the
        /// id is kept, and UnLockPath only logs it.
        /// </summary>
        private Guid LockPath(
            int threadId,
            ObjectLock objectLock,
            ResourcePath resourcePath,
            string actionName)
        {
            var lockId = Guid.NewGuid();
            _logger.LogInformation($"Lovk {objectLock} started for {actionName} threadId: {threadId} path :{resourcePath} lockId={lockId}");
            return lockId;
        }

        private void UnLockPath(Guid lockId, string actionName)
        {
            _logger.LogInformation($"lock released : {lockId} {actionName}");
        }

        /// <summary>
        /// Roots are matched after lowercasing, so roots differing only in case reach the same
        /// mount; an unknown root throws 404 naming that root.
        /// </summary>
        internal IStorageService GetStorageService(ContainerPath rootPath)
        {
            var checkPath = rootPath.Value.ToLowerInvariant();
            if (!_storageServices.ContainsKey(checkPath))
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Resources.ResourceNotFound, (ResourcePath)rootPath);
            }
            return (IStorageService)_storageServices[checkPath];
        }

        /// <summary>
        /// Dispatches on IsCollectionPath to the typed overloads below, rewrapping the value so the
        /// result keeps the matching path type.
        /// </summary>
        internal static ResourcePath GetStorageRelativePath(ResourcePath resourcePath, ContainerPath rootPath)
        {
            if (!resourcePath.IsCollectionPath)
            {
                return GetStorageRelativePath(new EntryPath(resourcePath.Value), rootPath);
            }

            return GetStorageRelativePath(new ContainerPath(resourcePath.Value), rootPath);

        }

        /// <summary>
        /// Cuts the root's length off the front of the path. "/" itself is returned as is, and a
        /// path shorter than the root maps to "/". Example: a root of 6 characters and a path of 8
        /// give Substring(6, 2), the last 2 characters.
        /// </summary>
        internal static ContainerPath GetStorageRelativePath(ContainerPath containerPath, ContainerPath rootPath)
        {
            if (containerPath.Value == "/")
            {
                return containerPath;
            }

            if (rootPath.Value.Length > containerPath.Value.Length)
            {
                return new ContainerPath("/");
            }

            return new ContainerPath((containerPath.Value).Substring(rootPath.Value.Length
                    , containerPath.Value.Length - (rootPath.Value.Length)));

        }

        /// <summary>
        /// Same cut for entries, but a path shorter than the root throws instead of mapping to "/".
        /// Example: a root of 6 characters and an entry path of 11 keep the last 5.
        /// </summary>
        internal static EntryPath GetStorageRelativePath(EntryPath entryPath, ContainerPath rootPath)
        {
            if (rootPath.Value.Length > entryPath.Value.Length)
            {
                throw new Exception("The path is not the specified root. ");
            }
            return new EntryPath((entryPath.Value).Substring(rootPath.Value.Length
                    , entryPath.Value.Length - (rootPath.Value.Length)));

        }

        /// <summary>
        /// Hands the root storage every mount path except "/" as a ContainerPath list; it runs
        /// after every add or remove so that list matches the dictionary. The cast relies on the
        /// "/" entry being the RootStorage the constructor put there.
        /// </summary>
        private void UpdateRootStoragePaths()
        {
            var paths = _storageServices.Keys.Select((path) => path)
                .Where((path) => path != "/")
                .Select((path) => new ContainerPath((string)path))
                .ToList();
            var rootServiceConatained = (RootStorage)GetStorageService(new ContainerPath("/"));
            rootServiceConatained.UpdateVirtualPaths(paths);
        }

        /// <summary>
        /// Lowercases the key and removes it if mounted; an absent key is ignored, and the root's
        /// list is refreshed only after a real removal.
        /// </summary>
        public void UnregisterStorageService(string rootPath)
        {
            rootPath = rootPath.ToLowerInvariant();
            if (_storageServices.ContainsKey(rootPath))
            {
                _storageServices.Remove(rootPath);
                UpdateRootStoragePaths();
            }
        }

        /// <summary>
        /// Puts the root in front of a mount-relative path, dropping the path's first character; a
        /// root of 6 characters and a path of 3 give 8 characters.
        /// </summary>
        public static ContainerPath MergeWithRoot(ContainerPath rootPath, ContainerPath path)
        {
            return new ContainerPath(rootPath.Value + path.Value.Substring(1, path.Value.Length - 1));
        }

        public static EntryPath MergeWithRoot(ContainerPath rootPath, EntryPath path)
        {
            return new EntryPath(rootPath.Value + path.Value.Substring(1, path.Value.Length - 1));
        }

        /// <summary>
        /// Callback handed to the root storage for making a repository. The name is trimmed of
        /// slashes and lowercased, then compared with the existing non-dot folders; a clash throws
        /// 412, which the outer catch returns as a failed Result like any other error. The default
        /// options are mounted first, and only on success is the folder created and the options
        /// written; a failed mount becomes a 412 carrying its message.
        /// </summary>
        private Result CreateRepoWithFileSystem(string repoName)
        {
            try
            {
                if (_rootRepoPath == null)
                {
                    return Result.Fail(new Exception("Root repo path is null. Storage not Initilized."));
                }
                var newRepoName = repoName.Trim('/').ToLowerInvariant();
                var items = _rootRepoPath.GetDirectories()
                    .Select(repoDirectory => repoDirectory.Name.ToLowerInvariant())
                    .Where(c => !c.StartsWith(".", StringComparison.Ordinal));

                if (items.Any(r => r.Equals(newRepoName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ResourceAlreadyExists);

                }

                var storageOptions = StorageOptions
                    .GetDefaultRepoConfiguration(_rootRepoPath, newRepoName);

                var res = MountStorage(storageOptions);

                return res.Match(
                    () =>
                    {
                        _rootRepoPath.CreateSubdirectory(newRepoName);
                        StorageHelper.WriteStoreOptions(
                            _rootRepoPath,
                            newRepoName,
                            storageOptions);

                        return Result.Ok();
                    },
                    (ex) =>
                    {
                        return Result.Fail(new ObrorenException(
                            HttpStatusCode.PreconditionFailed, ex.Message));
                    });
            }
            catch (Exception ex)
            {
                return Result.Fail(ex);
            }
        }

        /// <summary>
        /// Callback handed to the root storage for removing a repository; errors come back as a
        /// faulted Task rather than being thrown. The folder must exist among the non-dot folders
        /// and may hold only dot-prefixed items, otherwise 412. Example: a folder holding only
        /// .config is deleted along with it, while one holding a.txt is refused.
        /// </summary>
        private Task<bool> DeleteRepo(string repoName)
        {
            try
            {
                if (repoName.IndexOf("/") > -1)
                {
                    repoName = repoName.Trim('/');
                }

                if (_rootRepoPath == null)
                {
                    throw new Exception("Root repo path is null. Storage not Initilized.");
                }

                var items = _rootRepoPath.GetDirectories()
                    .Select((repoDirectory) => repoDirectory.Name.ToLowerInvariant())
                    .Where(r => !r.StartsWith(".", StringComparison.Ordinal));

                if (!items.Any(r => r.Equals(repoName, StringComparison.OrdinalIgnoreCase)))
                {
                    return Task.FromException<bool>(
                        new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.FolderNotFound));
                }

                // Built from the trimmed name as given, joined with '/'.
                var dirPath = _rootRepoPath.FullName + "/" + repoName;
                var directoryRepo = new DirectoryInfo(dirPath);

                if (directoryRepo.GetFileSystemInfos()
                    .Select((item) => item.Name.ToLowerInvariant())
                    .Any((itemName) => !itemName.StartsWith(".", StringComparison.Ordinal)))
                {
                    return Task.FromException<bool>(
                        new ObrorenException(HttpStatusCode.PreconditionFailed,
                        Resources.FolderCannotbeDeletedFolderNotEmpty));
                }

                // The directory is removed before the storage is unmounted. The unmount key is the
                // lowercased name wrapped in slashes.
                directoryRepo.Delete(true);
                this.UnMountStorage("/" + repoName.ToLowerInvariant() + "/");

                return Task.FromResult<bool>(true);
            }
            catch (Exception ex)
            {
                return Task.FromException<bool>(ex);
            }
        }

        /// <summary>
        /// The version and workspace methods below route like the rest: the root comes from the
        /// entry path, the relative path goes to that mount, and the other arguments pass through
        /// unchanged.
        /// </summary>
        async Task<SortedList<VersionNumber, IVersionInfo>> IStorageService.GetAllVersionsAsync(EntryPath resourcePath)
        {
            var rootPath = resourcePath.GetRoot();
            return await GetStorageService(rootPath).GetAllVersionsAsync(GetStorageRelativePath(resourcePath, rootPath));
        }

        async Task IStorageService.CreateWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber? versionNumber)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).CreateWorkspaceCopyAsync(GetStorageRelativePath(resourcePath, rootPath), versionNumber);
        }

        async Task IStorageService.WriteWorkspaceCopyAsync(EntryPath resourcePath, byte[] fileContent)
        {
            try
            {
                var rootPath = resourcePath.GetRoot();
                await GetStorageService(rootPath).WriteWorkspaceCopyAsync(GetStorageRelativePath(resourcePath, rootPath), fileContent);
            }
            catch { throw; }
        }

        async Task IStorageService.WriteWorkspaceCopyAsync(EntryPath resourcePath, string tempFilePath)
        {
            try
            {
                var rootPath = resourcePath.GetRoot();
                await GetStorageService(rootPath).WriteWorkspaceCopyAsync(GetStorageRelativePath(resourcePath, rootPath), tempFilePath);
            }
            catch { throw; }
        }

        async Task IStorageService.DeleteWorkspaceCopyAsync(EntryPath resourcePath)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).DeleteWorkspaceCopyAsync(GetStorageRelativePath(resourcePath, rootPath));
        }

        /// <summary>
        /// Version number, publisher, comment, status and keepOld are passed to the owning mount
        /// unchanged.
        /// </summary>
        async Task IStorageService.PublishWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber versionNumber, string publishedBy, string comment, string status, bool keepOld)
        {
            var rootPath = resourcePath.GetRoot();
            await GetStorageService(rootPath).PublishWorkspaceCopyAsync(GetStorageRelativePath(resourcePath, rootPath), versionNumber, publishedBy, comment, status, keepOld);
        }
    }
}
