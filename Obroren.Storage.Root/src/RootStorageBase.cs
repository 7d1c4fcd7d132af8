/*
 * Presents a configured directory as the top level of the storage tree, answering
 * `IStorageService` calls for the root itself. Child collections come from the virtual path list,
 * which is set through `UpdateVirtualPaths`. `CreateCollection` and `DeleteCollection` act on real
 * subdirectories of the configured directory. Entry, property, version and attribute writes are
 * refused with `ObrorenException`, while reads return empty results. `InitilizeStorage` must run
 * before the other members, since it sets the directory and feature set they read and clears the
 * virtual path list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Storage.Abstractions;

namespace Obroren.Storage.Root
{
    public class RootStorageBase : IStorageService
    {
        /// <summary>
        /// Set only by `InitilizeStorage`; until then it is null and any member that reads it
        /// throws.
        /// </summary>
        private DirectoryInfo rootRepoPath;
        /// <summary>
        /// Feature numbers parsed from settings; `IsRepositorySupport` looks values up here, so it
        /// throws before initialization.
        /// </summary>
        private HashSet<int> features;
        protected DirectoryInfo RootRepoPath
        {
            get
            {
                return this.rootRepoPath;
            }
        }
        /// <summary>
        /// Every listing and existence check below reads this list, whatever container path it is
        /// given.
        /// </summary>
        List<ContainerPath> virtualPaths = new List<ContainerPath>();

        public RootStorageBase()
        {
        }

        public void UpdateVirtualPaths(List<ContainerPath> virtualPaths)
        {
            // Copies the argument, so later changes to the caller's list do not reach this
            // instance; `InitilizeStorage` empties it again, so call this afterwards.
            this.virtualPaths = new List<ContainerPath>(virtualPaths);
        }

        void IStorageService.InitilizeStorage(Dictionary<string, object> settings)
        {
            // A missing "directory" key or a non-string value throws here before any other state
            // is set.
            this.rootRepoPath = new DirectoryInfo((string)settings["directory"]);
            this.virtualPaths = new List<ContainerPath>();
            if (settings.ContainsKey("features"))
            {
                // Splits on commas, drops empty pieces, maps text that is not an integer to 0,
                // then keeps positives; for example "3,x,0,5,3" yields {3, 5}, with the duplicate
                // collapsed by the set.
                this.features = new HashSet<int>(Convert.ToString(settings["features"]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
                {
                    int i;
                    return int.TryParse(s, out i) ? i : 0;
                }).Where(i => i > 0));
            }
            else
            {
                // Without a "features" key the set is empty, so every feature query returns false.
                this.features = new HashSet<int>();
            }
            // Creating the directory here means the later `GetDirectories` calls in
            // `CreateCollection` and `DeleteCollection` find it present.
            if (!this.rootRepoPath.Exists)
                this.rootRepoPath.Create();
        }

        /// <summary>
        /// The container path is ignored; support is decided by the feature number alone.
        /// </summary>
        public bool IsRepositorySupport(ContainerPath resourcePath, Storage.Abstractions.RepositoryFeature repositoryFeature)
        {
            return this.features.Contains((int)repositoryFeature);
        }

        bool IStorageService.IsExists(ResourcePath resourcePath)
        {
            // The root always exists; other non-collection paths are reported absent, and
            // collection paths are checked against the virtual list.
            if (resourcePath.Value == "/")
                return true;
            else if (!resourcePath.IsCollectionPath())
                return false;
            else
                return this.IsCollectionExists(new ContainerPath(resourcePath.Value));
        }

        bool IStorageService.IsCollectionExists(ContainerPath containerPath)
        {
            return this.IsCollectionExists(containerPath);
        }

        bool IStorageService.IsEntryExists(EntryPath resourcePath)
        {
            // This storage holds no entries, so every entry path is reported absent.
            return false;
        }

        private bool IsCollectionExists(ContainerPath containerPath)
        {
            // Matching ignores case, so a virtual path "Docs" satisfies a query for "docs".
            return ((ResourcePath)containerPath).Value == "/" || this.virtualPaths.Any(virtualPath => ((ResourcePath)virtualPath).Value.Equals(((ResourcePath)containerPath).Value, StringComparison.OrdinalIgnoreCase));
        }

        (ResourcePath resourcePath, DateTime creationDate, DateTime moditifactionDate, bool isDocument, bool isReadOnly, long size, string mimeType) IStorageService.GetResourceInfo(ResourcePath resourcePath)
        {
            // Whatever path is asked for, the answer describes the root: a read-only collection,
            // not a document, with size 0 and an empty MIME type.
            return ((ResourcePath)new ContainerPath("/"), new DateTime(2018, 1, 1), new DateTime(2018, 1, 1), false, true, 0, string.Empty);
        }

        IEnumerable<ResourcePath> IStorageService.EnumerateSubItems(ContainerPath collectionPath)
        {
            // Every virtual path is yielded regardless of `collectionPath`, so asking for the
            // children of a virtual path returns the same list as asking for the root.
            foreach (var path in this.virtualPaths)
                yield return path;
        }

        IEnumerable<ContainerPath> IStorageService.EnumerateSubCollections(ContainerPath collectionPath)
        {
            foreach (var path in this.virtualPaths)
                yield return path;
        }

        IEnumerable<EntryPath> IStorageService.EnumerateSubEntries(ContainerPath collectionPath)
        {
            return Enumerable.Empty<EntryPath>();
        }

        /// <summary>
        /// Builds a map from each virtual path's value to empty checksum and ETag strings; two
        /// virtual paths with identical values make `Add` throw, which faults the returned task.
        /// </summary>
        Task<Dictionary<string, (string md5CheckSum, string eTag)>> IStorageService.GetCatalog(ContainerPath collectionPath)
        {
            return Task.Run(() =>
            {
                var list = new Dictionary<string, (string, string)>();
                foreach (var path in this.virtualPaths)
                    list.Add(((ResourcePath)path).Value, (string.Empty, string.Empty));
                return list;
            });
        }

        IList<ResourcePath> IStorageService.GetSubItems(ContainerPath collectionPath)
        {
            return this.virtualPaths.Select(c => (ResourcePath)c).ToList();
        }

        IList<ContainerPath> IStorageService.GetSubCollections(ContainerPath collectionPath)
        {
            // Returns the stored list itself rather than a copy.
            return this.virtualPaths;
        }

        IList<EntryPath> IStorageService.GetSubEntries(ContainerPath collectionPath)
        {
            return new List<EntryPath>();
        }

        (string etagCalculate, string md5ChekSum) IStorageService.GetETagAndCheckSum(ResourcePath resourcePath)
        {
            // The ETag is the hash of "/" for every path, so it does not change when the virtual
            // paths do.
            return (StringOperations.GetStringHash("/"), string.Empty);
        }

        /// <summary>
        /// Log writes are accepted and discarded.
        /// </summary>
        void IStorageService.WriteLog(ResourcePath resourcePath, DateTime actionDate, string actionBy, string actionType, object value)
        {
        }

        ContainerPath IStorageService.CreateAutoNamedCollection(ContainerPath parentPath)
        {
            // Auto-named children cannot be made here; only named collections through
            // `CreateCollection`.
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        public virtual void CreateCollection(ContainerPath containerPath)
        {
            // The new directory name is the lowercased last segment of the path.
            string newRepoName = containerPath.ResourceName().ToLowerInvariant();
            // Existing names are lowercased and dot-prefixed directories skipped before comparing,
            // so "Repo" is refused when "repo" already exists.
            bool isRepositoryExists = this.rootRepoPath.GetDirectories().Select(repoDirectory => repoDirectory.Name.ToLowerInvariant()).Where(repoName => !repoName.StartsWith(".", StringComparison.Ordinal)).Any(repoName => repoName.Equals(newRepoName, StringComparison.OrdinalIgnoreCase));
            if (isRepositoryExists)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ResourceAlreadyExists);

            // Created with the lowercased name, which keeps on-disk names consistent with the
            // lowercase comparison above.
            this.rootRepoPath.CreateSubdirectory(newRepoName);
        }

        public virtual void DeleteCollection(ContainerPath containerPath, bool recursive)
        {
            // Mirrors `CreateCollection`: the lowercased last segment must match a non-dot
            // directory, or a precondition error is thrown.
            string deleteRepoName = containerPath.ResourceName().ToLowerInvariant();
            bool isRepositoryExists = this.rootRepoPath.GetDirectories().Select(repoDirectory => repoDirectory.Name.ToLowerInvariant()).Where(repoName => !repoName.StartsWith(".", StringComparison.Ordinal)).Any(repoName => repoName.Equals(deleteRepoName, StringComparison.OrdinalIgnoreCase));
            if (!isRepositoryExists)
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.FolderNotFound);

            // The path is rebuilt from the lowercased name, not taken from the matched
            // `DirectoryInfo`.
            var directory = new DirectoryInfo(this.rootRepoPath.FullName + "/" + deleteRepoName);
            // Only entries whose names do not start with "." count; a folder holding just ".git"
            // counts as 0 and may be deleted.
            int filesCount = directory.GetFileSystemInfos().Select(item => item.Name.ToLowerInvariant()).Where(itemName => !itemName.StartsWith(".", StringComparison.Ordinal)).Count();
            if (filesCount > 0)
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.FolderCannotbeDeletedFolderNotEmpty);

            // Recursive delete also removes the dot-prefixed entries that were ignored by the
            // count above.
            directory.Delete(true);
        }

        void IStorageService.RemoveProperty(ResourcePath resourcePath, String propertyName)
        {
            // Property and meta writes throw on the root, while the matching reads below return
            // null or empty collections.
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot);
        }
        string IStorageService.GetPropertyValue(ResourcePath resourcePath, String propertyName)
        {
            return null;
        }
        void IStorageService.SetPropertyValue(ResourcePath resourcePath, String propertyName, string value)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot);
        }
        void IStorageService.SetPropertyValues(ResourcePath resourcePath, String propertyName, IList<string> values)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot);
        }
        void IStorageService.SetPropertyKeyValueCollection(ResourcePath resourcePath, String propertyName, Dictionary<string, object> values)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot);
        }
        void IStorageService.SetMeta(ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot);
        }
        Dictionary<string, Dictionary<string, object>> IStorageService.GetAllMeta(ResourcePath resourcePath)
        {
            return new Dictionary<string, Dictionary<string, object>>();
        }
        Dictionary<string, object> IStorageService.GetMeta(ResourcePath resourcePath, string metaName)
        {
            return new Dictionary<string, object>();
        }
        IList<string> IStorageService.GetPropertyValues(ResourcePath resourcePath, String propertyName)
        {
            return new List<string>();
        }
        Dictionary<string, object> IStorageService.GetPropertyKeyValueCollection(ResourcePath resourcePath, String propertyName)
        {
            return new Dictionary<string, object>();
        }
        void IStorageService.WriteWorkspaceCopy(EntryPath resourcePath, byte[] fileContent)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        void IStorageService.WriteWorkspaceCopy(EntryPath resourcePath, string tempFilePath)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        void IStorageService.Move(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.RootFoldersCannotbeMoved);
        }
        void IStorageService.Copy(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, CopyOptions options)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.RootFoldersCannotbeCopied);
        }
        void IStorageService.PublishWorkspaceCopy(EntryPath resourcePath, VersionNumber versionNumber, string publishedBy, string comment, string status, bool keepOld)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        byte[] IStorageService.ReadResourceContent(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte)
        {
            // Content reads report NotFound rather than the precondition failure used by the write
            // operations.
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Resources.DocumentNotFound);
        }
        void IStorageService.ReadResourceContent(EntryPath resourcePath, VersionNumber? versionNumber, Stream stream)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Resources.DocumentNotFound);
        }
        void IStorageService.CreateFile(EntryPath resourcePath, string tempFilePath)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        void IStorageService.CreateFile(EntryPath resourcePath, byte[] content)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        void IStorageService.CreateFile(EntryPath resourcePath)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        void IStorageService.CreateWorkspaceCopy(EntryPath resourcePath, VersionNumber? versionNumber)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType);
        }
        void IStorageService.DeleteFile(EntryPath resourcePath)
        {
            // Entry deletion is refused; only `DeleteCollection` removes anything from disk.
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.RootFolderCannotbeDeleted);
        }

        void IStorageService.SetCreationDate(ResourcePath resourcePath, DateTime creationDate)
        {
            // Attribute changes are refused for every path, consistent with `GetResourceInfo`
            // reporting read-only.
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.AttributesCannotbeChangeOnThisResourceType);
        }
        void IStorageService.SetReadOnly(ResourcePath resourcePath, bool value)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.AttributesCannotbeChangeOnThisResourceType);
        }
        void IStorageService.SetHidden(ResourcePath resourcePath, bool value)
        {
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.AttributesCannotbeChangeOnThisResourceType);
        }
        SortedList<VersionNumber, IVersionInfo> IStorageService.GetAllVersions(EntryPath resourcePath)
        {
            // Version history is never available here, because this storage holds no entries.
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.VersionControlOnlySupportedForDocuments);
        }
        void IStorageService.DeleteWorkspaceCopy(EntryPath resourcePath)
        {
            // Workspace copies cannot exist here, since creating them is refused as well.
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot);
        }
    }
}
