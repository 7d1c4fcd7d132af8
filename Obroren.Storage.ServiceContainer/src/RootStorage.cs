/*
 * Serves the root level of a storage tree, where only "/" and a list of virtual container paths
 * exist as collections and there are no entries. Collection creation and deletion go to the two
 * delegates given to the constructor, called with the lowercased resource name. Most other
 * operations return faulted tasks carrying an ObrorenException with an HTTP status. Supported
 * features come from a comma-separated "features" setting read in InitilizeStorage.
 * InitilizeStorage clears the virtual path list, so UpdateVirtualPaths must run after it for those
 * paths to stay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Storage.ServiceContainer;

internal class RootStorage : IStorageService
{
    /// <summary>
    /// Receives the lowercased resource name and returns a Result; a failed Result is rethrown by
    /// CreateCollectionAsync.
    /// </summary>
    private readonly Func<string, Result> CreateRepo;
    private readonly Func<string, Task<bool>> DeleteRepo;
    private readonly Guid _guid;
    /// <summary>
    /// Holds only positive feature ids; IsRepositorySupport checks the enum value cast to int
    /// against this set.
    /// </summary>
    private HashSet<int> features;
    private ILogger _logger;
    /// <summary>
    /// Backs every existence check and sub-item listing; it is replaced as a whole, never edited in
    /// place.
    /// </summary>
    private List<ContainerPath> virtualPaths = new();

    public RootStorage(Guid guid, Func<string, Result> createRepo, Func<string, Task<bool>> deleteRepo)
    {
        this._guid = guid;
        CreateRepo = createRepo;
        DeleteRepo = deleteRepo;
        // Starts empty, so IsRepositorySupport returns false for every feature until
        // InitilizeStorage reads settings.
        features = new HashSet<int>();
    }

    #region Storage

    void IStorageService.InitilizeStorage(ILogger logger, Dictionary<string, object> settings)
    {
        _logger = logger;
        // Drops any paths set earlier through UpdateVirtualPaths.
        virtualPaths = new List<ContainerPath>();

        if (settings.ContainsKey("features"))
        {
            // A missing or null value gives an empty string, which yields an empty feature set.
            string rawSettings = Convert.ToString(settings["features"]) ?? string.Empty;

            // Example: "3, x,0,-2,5,3" splits into six parts; " x" fails to parse and becomes 0,
            // then 0 and -2 are filtered out and the duplicate 3 collapses, leaving {3, 5}.
            this.features = new HashSet<int>(
                rawSettings.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(s =>
                    {
                        if (int.TryParse(s, out var id))
                            return id;
                        // Unparsable parts map to 0 so the positive-only filter removes them
                        // together with zero and negative ids.
                        return 0;
                    })
                    .Where(i => i > 0)
            );
        }
        else
        {
            features = new HashSet<int>();
        }
    }

    /// <summary>
    /// The path is not consulted, so every path gets the same answer.
    /// </summary>
    bool IStorageService.IsRepositorySupport(ContainerPath path, RepositoryFeature repositoryFeature)
        => features.Contains((int)repositoryFeature);

    async Task IStorageService.CreateCollectionAsync(ContainerPath containerPath)
    {
        // Invariant lowercasing makes "Docs" and "DOCS" resolve to the same repository name
        // "docs".
        string repoName = containerPath.ResourceName().ToLowerInvariant();

        // Success yields a completed task; on failure the Result's exception is thrown, so the
        // awaiting caller sees it as a faulted task.
        await CreateRepo(repoName).Match(
            () => Task.CompletedTask,
            ex => throw ex
        );
    }

    async Task IStorageService.DeleteCollectionAsync(ContainerPath containerPath, bool recursive)
    {
        string repoName = containerPath.ResourceName().ToLowerInvariant();

        // The delegate's boolean result is awaited but does not change what this method returns.
        await DeleteRepo(repoName);
    }

    #endregion

    public void UpdateVirtualPaths(List<ContainerPath> virtualPaths)
    {
        // Copies the list so later changes to the caller's list do not alter this instance's
        // state.
        this.virtualPaths = new List<ContainerPath>(virtualPaths);
    }

    Task<ExistResult> IStorageService.IsExistsAsync(ResourcePath resourcePath)

    {
        try
        {
            // A non-collection path gets a trailing "/" so it is tested as a container, e.g.
            // "/docs" becomes "/docs/"; the result is therefore only ever None or Collection,
            // never an entry.
            var containerPath = new ContainerPath(resourcePath.Value + (resourcePath.IsCollectionPath ? "" : "/"));

            if (!IsCollectionExists(containerPath))
                return Task.FromResult(ExistResult.None);
            else
                return Task.FromResult(ExistResult.Collection);
        }
        catch (Exception ex)
        {
            // Failures, such as an invalid path, come back as a faulted task instead of being
            // thrown synchronously.
            return Task.FromException<ExistResult>(ex);
        }
    }

    Task<bool> IStorageService.IsCollectionExistsAsync(ContainerPath containerPath)
    {
        try
        {
            if (!IsCollectionExists(containerPath))
                return Task.FromResult(false);
            else
                return Task.FromResult(true);
        }
        catch (Exception e)
        {
            return Task.FromException<bool>(e);
        }
    }

    /// <summary>
    /// No entries exist at the root, so this is false for any path.
    /// </summary>
    Task<bool> IStorageService.IsEntryExistsAsync(EntryPath resourcePath)
        => Task.FromResult(false);

    private bool IsCollectionExists(ContainerPath containerPath)
    {
        // The root counts as existing even when no virtual paths are set.
        if (containerPath.Value == "/")
            return true; // Well known virtual path.

        // Matching ignores case but is otherwise exact, so "/Docs/" matches "/docs/" while "/docs"
        // without the trailing slash does not.
        bool Search(ContainerPath virtualPath)
            => virtualPath.Value.Equals(containerPath.Value, StringComparison.OrdinalIgnoreCase);

        bool result = this.virtualPaths.Any(Search);
        return result;
    }

    /// <summary>
    /// Returns the same root container info for any path, with a fixed creation date and marked
    /// writable.
    /// </summary>
    Task<Result<IResourceInfo>> IStorageService.GetResourceInfoAsync(ResourcePath resourcePath)
        => Task.FromResult(Result<IResourceInfo>.Ok((IResourceInfo)ResourceInfo.Container(_guid, new ContainerPath("/"), new DateTime(2018, 1, 1), false, true /*writable*/, String.Empty)));

    async IAsyncEnumerable<ResourcePath> IStorageService.EnumerateSubItemsAsync(ContainerPath collectionPath, CancellationToken cancellationToken)
    {
        // The requested collection and the cancellation token are not consulted; the virtual paths
        // are listed for any collection.
        await foreach (var c in this.virtualPaths.ToAsyncEnumerable())
            yield return c;
    }

    async IAsyncEnumerable<ContainerPath> IStorageService.EnumerateSubCollectionsAsync(ContainerPath collectionPath, CancellationToken cancellationToken)
    {
        await foreach (var c in this.virtualPaths.ToAsyncEnumerable())
            yield return c;
    }

    async IAsyncEnumerable<EntryPath> IStorageService.EnumerateSubEntriesAsync(ContainerPath collectionPath,
        CancellationToken cancellationToken)
    {
        // Yields nothing, since the root holds no entries.
        await foreach (var c in AsyncEnumerable.Empty<EntryPath>())
            yield return c;
    }

    /// <summary>
    /// Builds a new list, casting each container path to a resource path.
    /// </summary>
    Task<IList<ResourcePath>> IStorageService.GetSubItemsAsync(ContainerPath collectionPath)
        => Task.FromResult((IList<ResourcePath>)(this.virtualPaths.Select(c => (ResourcePath)c).ToList()));

    /// <summary>
    /// Hands out the internal list itself, so a caller that changes it changes this instance's
    /// paths.
    /// </summary>
    Task<IList<ContainerPath>> IStorageService.GetSubCollectionsAsync(ContainerPath collectionPath)
        => Task.FromResult((IList<ContainerPath>)this.virtualPaths);

    Task<IList<EntryPath>> IStorageService.GetSubEntriesAsync(ContainerPath collectionPath)
        => Task.FromResult((IList<EntryPath>)new List<EntryPath>());

    /// <summary>
    /// Children cannot be created here; the task faults with status 412 PreconditionFailed.
    /// </summary>
    Task<ContainerPath> IStorageService.CreateAutoNamedCollectionAsync(ContainerPath parentPath)
        => Task.FromException<ContainerPath>(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    Task<Dictionary<string, Dictionary<string, object>>> IStorageService.GetAllMetaAsync(ResourcePath resourcePath)
        => Task.FromResult(new Dictionary<string, Dictionary<string, object>>());

    /// <summary>
    /// Null stands for no metadata with that name; the other property reads likewise return empty
    /// or null.
    /// </summary>
    Task<Dictionary<string, object>?> IStorageService.GetMetaAsync(ResourcePath resourcePath, string metaName)
        => Task.FromResult<Dictionary<string, object>?>(null);

    Task<IList<string>> IStorageService.GetPropertyValuesAsync(ResourcePath resourcePath, string propertyName)
        => Task.FromResult((IList<string>)new List<string>());

    Task<Dictionary<string, object>?> IStorageService.GetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName)
        => Task.FromResult<Dictionary<string, object>?>(null);

    Task<string?> IStorageService.GetPropertyValueAsync(ResourcePath resourcePath, string propertyName)
        => Task.FromResult((string?)null);

    /// <summary>
    /// Every property and metadata write fails the same way, with PreconditionFailed and the
    /// root-operation message.
    /// </summary>
    Task IStorageService.RemovePropertyAsync(ResourcePath resourcePath, string propertyName)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot));

    Task IStorageService.SetPropertyValueAsync(ResourcePath resourcePath, string propertyName, string value)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot));

    Task IStorageService.SetPropertyValuesAsync(ResourcePath resourcePath, string propertyName, IList<string> values)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot));

    Task IStorageService.SetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName, Dictionary<string, object> values)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot));

    Task IStorageService.SetMetaAsync(ResourcePath resourcePath, string metaName, Dictionary<string, object>? metaValues)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot));

    /// <summary>
    /// Both workspace-copy writes fail because no documents can exist under this root.
    /// </summary>
    Task IStorageService.WriteWorkspaceCopyAsync(EntryPath resourcePath, byte[] fileContent)
    => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    Task IStorageService.WriteWorkspaceCopyAsync(EntryPath resourcePath, string tempFilePath)
    => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    /// <summary>
    /// Moving and copying fail with PreconditionFailed, each with its own message.
    /// </summary>
    Task IStorageService.MoveAsync(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, string? tempLocation)
    => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.RootFoldersCannotbeMoved));

    Task IStorageService.CopyAsync(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, CopyOptions options, string? tempLocation)
    => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.RootFoldersCannotbeCopied));

    Task IStorageService.PublishWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber versionNumber, string publishedBy, string comment, string status, bool keepOld)
    => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    /// <summary>
    /// Content reads fail with NotFound rather than PreconditionFailed, since no document is there
    /// to read.
    /// </summary>
    Task<byte[]> IStorageService.ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte)
        => Task.FromException<byte[]>(new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound));

    Task IStorageService.ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte, Stream stream)
        => Task.FromException(new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound));

    /// <summary>
    /// All three file-creation overloads fail with the same PreconditionFailed error.
    /// </summary>
    Task IStorageService.CreateFileAsync(EntryPath resourcePath, string tempFilePath)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    Task IStorageService.CreateFileAsync(EntryPath resourcePath, byte[] content)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    Task IStorageService.CreateFileAsync(EntryPath resourcePath)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    Task IStorageService.CreateWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber? versionNumber)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.ChildDocumentCannotBeCreatedInThisResourceType));

    /// <summary>
    /// Deleting a file fails with PreconditionFailed and the root-folder-deletion message.
    /// </summary>
    Task IStorageService.DeleteFileAsync(EntryPath resourcePath)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.RootFolderCannotbeDeleted));

    /// <summary>
    /// Attribute changes (creation date, read-only, hidden) all fail with the same
    /// PreconditionFailed error.
    /// </summary>
    Task IStorageService.SetCreationDateAsync(ResourcePath resourcePath, DateTime creationDate)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.AttributesCannotbeChangeOnThisResourceType));

    Task IStorageService.SetReadOnlyAsync(ResourcePath resourcePath, bool value)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.AttributesCannotbeChangeOnThisResourceType));

    Task IStorageService.SetHiddenAsync(ResourcePath resourcePath, bool value)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.AttributesCannotbeChangeOnThisResourceType));

    /// <summary>
    /// Version history is refused with PreconditionFailed, as it applies only to documents.
    /// </summary>
    Task<SortedList<VersionNumber, IVersionInfo>> IStorageService.GetAllVersionsAsync(EntryPath resourcePath)
        => Task.FromException<SortedList<VersionNumber, IVersionInfo>>(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.VersionControlOnlySupportedForDocuments));

    Task IStorageService.DeleteWorkspaceCopyAsync(EntryPath resourcePath)
        => Task.FromException(new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.UnsupportedOperationOnRoot));
}
