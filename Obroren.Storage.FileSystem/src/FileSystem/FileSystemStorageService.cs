/*
 * Implements IStorageService for a repository kept in a folder on disk, turning each call into a
 * FileSystem, FsIo or VersioningMethods call that is given the repository root. InitilizeStorage
 * must run first: it sets the root path and the feature set that other members read. Before that
 * call the root is empty and no feature is reported as supported. Members wrapped in
 * Task.FromResult or Task.CompletedTask do their disk work synchronously and return a finished
 * task. Creation calls pass a fresh Guid each time, and meta names get a "meta." prefix before
 * they are stored as key-value properties.
 */
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Storage.FileSystemBase;
using Obroren.Types;
using Resources = Obroren.Base.Properties.Resources;
using Microsoft.Extensions.Logging;
using System.Net;

namespace Obroren.Storage.FileSystem;

/// <summary>
/// Storage engine for one repository folder on disk, loaded by the storage container as a plug-in.
/// Paths are relative to the repository; the work is done by FileSystem, VersioningMethods and FsIo.
/// </summary>
public class FileSystemStorageService : IStorageService
{
    /// <summary>
    /// Repository root on disk, set only by InitilizeStorage and empty until then; every resource
    /// path handed to FileSystem and FsIo is resolved against it.
    /// </summary>
    private string _mappedFileSystemPath = string.Empty;
    /// <summary>
    /// Numeric feature ids this repository reports as supported, parsed from the "features"
    /// setting.
    /// </summary>
    private HashSet<int> _features = new();

    /// <summary>
    /// Example: a "directory" of "" with a [DefaultStorePath] of "/data/repo" gives the root
    /// /data/repo, because an empty directory counts as unset. A "features" value of "3, 7,x,-2,,5"
    /// gives {3, 7, 5}. The split drops the empty entry, and " 7" parses because int.TryParse
    /// allows surrounding spaces. "x" parses as 0 and -2 is negative, so the &gt; 0 filter drops
    /// both. Calling the method again replaces both fields.
    /// </summary>
    public void InitilizeStorage(ILogger logger, Dictionary<string, object> settings)
    {
        // "directory" wins when set; otherwise the container's [DefaultStorePath] names the repository folder.
        string? directory = settings.TryGetValue("directory", out object? dir) ? Convert.ToString(dir) : null;
        if (string.IsNullOrEmpty(directory) && settings.TryGetValue("[DefaultStorePath]", out object? storePath))
        {
            directory = Convert.ToString(storePath);
        }
        // When neither key gives a value, the root stays empty.
        _mappedFileSystemPath = directory ?? string.Empty;
        string rawFeatures = settings.TryGetValue("features", out object? features) ? Convert.ToString(features) ?? string.Empty : string.Empty;
        _features = new HashSet<int>(rawFeatures.Split(",", StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.TryParse(s, out int id) ? id : 0).Where(i => i > 0));
    }

    /// <summary>
    /// The path argument is ignored, so support is decided per repository. A feature whose numeric
    /// value is zero or below is never reported, because such ids are filtered out on load.
    /// </summary>
    public bool IsRepositorySupport(ContainerPath path, RepositoryFeature feature) => _features.Contains((int)feature);

    /// <summary>
    /// Each create call generates its own Guid for FileSystem. This overload writes the given
    /// bytes, the next copies from a temporary file, and the third passes no content.
    /// </summary>
    public Task CreateFileAsync(EntryPath resourcePath, byte[] content)
        => FileSystem.CreateFileAsync(_mappedFileSystemPath, Guid.NewGuid(), resourcePath, content);

    public Task CreateFileAsync(EntryPath resourcePath, string tempFilePath)
        => FileSystem.CreateFileAsync(_mappedFileSystemPath, Guid.NewGuid(), resourcePath, tempFilePath);

    public Task CreateFileAsync(EntryPath resourcePath)
        => FileSystem.CreateFileAsync(_mappedFileSystemPath, Guid.NewGuid(), resourcePath);

    /// <summary>
    /// A null versionNumber is passed through to FileSystem unchanged.
    /// </summary>
    public Task CreateWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber? versionNumber)
        => FileSystem.CreateWorkspaceCopyAsync(_mappedFileSystemPath, resourcePath, versionNumber);

    public Task WriteWorkspaceCopyAsync(EntryPath resourcePath, byte[] fileContent)
        => FileSystem.WriteWorkspaceCopyAsync(_mappedFileSystemPath, resourcePath, fileContent);

    public Task WriteWorkspaceCopyAsync(EntryPath resourcePath, string tempFilePath)
        => FileSystem.WriteWorkspaceCopyAsync(_mappedFileSystemPath, resourcePath, tempFilePath);

    /// <summary>
    /// A null comment or status becomes an empty string here, so FileSystem always receives
    /// non-null text.
    /// </summary>
    public Task PublishWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber newVersionNumber, string publishedBy, string? comment, string? status, bool keepOld)
        => FileSystem.PublishWorkspaceCopyAsync(_mappedFileSystemPath, resourcePath, newVersionNumber, publishedBy, comment ?? string.Empty, status ?? string.Empty, keepOld);

    public Task DeleteWorkspaceCopyAsync(EntryPath resourcePath)
        => FileSystem.DeleteWorkspaceCopyAsync(_mappedFileSystemPath, resourcePath);

    /// <summary>
    /// recursive only decides whether the emptiness check runs; the same delete call follows in
    /// both cases. Example: a folder holding one file, with recursive false, fails with 412
    /// Precondition Failed before anything is removed.
    /// </summary>
    public async Task DeleteCollectionAsync(ContainerPath resourcePath, bool recursive)
    {
        // Without recursive only an empty collection may be deleted.
        if (!recursive && FileSystem.GetSubItems(_mappedFileSystemPath, resourcePath).Count > 0)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, Resources.FolderCannotbeDeletedFolderNotEmpty);
        }
        await FileSystem.DeleteCollectionAsync(_mappedFileSystemPath, resourcePath);
    }

    /// <summary>
    /// A null result from FileSystem becomes an empty array, so callers never receive null.
    /// startByte and endByte pass through unchanged.
    /// </summary>
    public async Task<byte[]> ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte)
        => await FileSystem.ReadResourceContentAsync(_mappedFileSystemPath, resourcePath, versionNumber, startByte, endByte) ?? Array.Empty<byte>();

    /// <summary>
    /// This overload writes into the caller's stream instead of returning bytes, and the stream is
    /// not disposed here.
    /// </summary>
    public Task ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte, Stream stream)
        => FileSystem.ReadResourceContentAsync(_mappedFileSystemPath, resourcePath, versionNumber, startByte, endByte, stream);

    public Task CreateCollectionAsync(ContainerPath resourcePath)
        => FileSystem.CreateDirectoryAsync(_mappedFileSystemPath, Guid.NewGuid(), resourcePath);

    /// <summary>
    /// Returns the path of the new folder, whose name FileSystem chooses under parentPath.
    /// </summary>
    public Task<ContainerPath> CreateAutoNamedCollectionAsync(ContainerPath parentPath)
        => FileSystem.CreateAutoNamedDirectoryAsync(_mappedFileSystemPath, Guid.NewGuid(), parentPath);

    public Task DeleteFileAsync(EntryPath resourcePath)
        => FileSystem.DeleteFileAsync(_mappedFileSystemPath, resourcePath);

    /// <summary>
    /// Each of the three existence checks maps the repository path to a disk path with
    /// FsIo.GetFilePath and answers synchronously. IsExistsAsync accepts either kind of path; the
    /// other two test only files or only directories.
    /// </summary>
    public Task<ExistResult> IsExistsAsync(ResourcePath resourcePath)
        => Task.FromResult(FsIo.IsPathExists(FsIo.GetFilePath(_mappedFileSystemPath, resourcePath)));

    public Task<bool> IsEntryExistsAsync(EntryPath resourcePath)
        => Task.FromResult(FsIo.IsFileExists(FsIo.GetFilePath(_mappedFileSystemPath, resourcePath)));

    public Task<bool> IsCollectionExistsAsync(ContainerPath resourcePath)
        => Task.FromResult(FsIo.IsDirectoryExists(FsIo.GetFilePath(_mappedFileSystemPath, resourcePath)));

    /// <summary>
    /// The move runs synchronously before the completed task is returned.
    /// </summary>
    public Task MoveAsync(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, string tempLocation)
    {
        FileSystem.Move(_mappedFileSystemPath, sourcePath, targetCollectionPath, targetName);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The kind of source path picks a directory copy or a file copy. Its Value is rewrapped in the
    /// matching typed path, so the target and options reach the right FileSystem method.
    /// </summary>
    public Task CopyAsync(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, CopyOptions options, string tempLocation)
        => sourcePath.IsCollectionPath
            ? FileSystem.CopyDirectoryAsync(_mappedFileSystemPath, new ContainerPath(sourcePath.Value), targetCollectionPath, targetName, options)
            : FileSystem.CopyFileAsync(_mappedFileSystemPath, new EntryPath(sourcePath.Value), targetCollectionPath, targetName, options);

    public Task<Result<IResourceInfo>> GetResourceInfoAsync(ResourcePath resourcePath)
        => FileSystem.GetResourceInfoAsync(_mappedFileSystemPath, resourcePath);

    public Task<IList<ResourcePath>> GetSubItemsAsync(ContainerPath collectionPath)
        => Task.FromResult(FileSystem.GetSubItems(_mappedFileSystemPath, collectionPath));

    public Task<IList<ContainerPath>> GetSubCollectionsAsync(ContainerPath collectionPath)
        => Task.FromResult(FileSystem.GetContainers(_mappedFileSystemPath, collectionPath));

    public Task<IList<EntryPath>> GetSubEntriesAsync(ContainerPath collectionPath)
        => Task.FromResult(FileSystem.GetEntries(_mappedFileSystemPath, collectionPath));

    public IAsyncEnumerable<ResourcePath> EnumerateSubItemsAsync(ContainerPath collectionPath, CancellationToken cancellationToken)
        => FileSystem.EnumerateSubItemsAsync(_mappedFileSystemPath, collectionPath, cancellationToken);

    public IAsyncEnumerable<ContainerPath> EnumerateSubCollectionsAsync(ContainerPath collectionPath, CancellationToken cancellationToken)
        => FileSystem.EnumerateContainersAsync(_mappedFileSystemPath, collectionPath, cancellationToken);

    public IAsyncEnumerable<EntryPath> EnumerateSubEntriesAsync(ContainerPath collectionPath, CancellationToken cancellationToken)
        => FileSystem.EnumarateEntriesAsync(_mappedFileSystemPath, collectionPath, cancellationToken);

    /// <summary>
    /// Single values are read and written through FileSystem's property methods;
    /// SetPropertyValuesAsync and RemovePropertyAsync below also write through
    /// SetPropertyValueAsync.
    /// </summary>
    public async Task<string> GetPropertyValueAsync(ResourcePath resourcePath, string propertyName)
        => await FileSystem.GetPropertyValueAsync(_mappedFileSystemPath, resourcePath, propertyName);

    public Task SetPropertyValueAsync(ResourcePath resourcePath, string propertyName, string value)
        => FileSystem.SetPropertyValueAsync(_mappedFileSystemPath, resourcePath, propertyName, value);

    public Task<IList<string>> GetPropertyValuesAsync(ResourcePath resourcePath, string propertyName)
        => FileSystem.GetPropertyValuesAsync(_mappedFileSystemPath, resourcePath, propertyName);

    // One value a line, as GetPropertyValuesAsync splits them.
    public Task SetPropertyValuesAsync(ResourcePath resourcePath, string propertyName, IList<string> values)
        => FileSystem.SetPropertyValueAsync(_mappedFileSystemPath, resourcePath, propertyName, string.Join("\n", values));

    /// <summary>
    /// Key-value collections use the same FileSystem methods as the meta members below, which pass
    /// a prefixed property name.
    /// </summary>
    public async Task<Dictionary<string, object>> GetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName)
        => await FileSystem.GetKeyValueCollectionAsync(_mappedFileSystemPath, resourcePath, propertyName);

    public Task SetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName, Dictionary<string, object> value)
        => FileSystem.SetKeyValueCollectionAsync(_mappedFileSystemPath, resourcePath, propertyName, value);

    // Meta is stored as the "meta.<name>" property; callers pass the name with or without the prefix.
    private static string MetaPropertyName(string metaName)
        => metaName.StartsWith("meta.", StringComparison.OrdinalIgnoreCase) ? metaName : "meta." + metaName;

    /// <summary>
    /// Example: "author" is read from "meta.author". "Meta.author" is used as given, because the
    /// prefix check ignores case.
    /// </summary>
    public async Task<Dictionary<string, object>> GetMetaAsync(ResourcePath resourcePath, string metaName)
        => await FileSystem.GetKeyValueCollectionAsync(_mappedFileSystemPath, resourcePath, MetaPropertyName(metaName));

    public Task SetMetaAsync(ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues)
        => FileSystem.SetKeyValueCollectionAsync(_mappedFileSystemPath, resourcePath, MetaPropertyName(metaName), metaValues);

    /// <summary>
    /// Returns all meta collections of the resource at once, as a nested dictionary from
    /// GetMetaCollectionAsync.
    /// </summary>
    public async Task<Dictionary<string, Dictionary<string, object>>> GetAllMetaAsync(ResourcePath resourcePath)
        => await FileSystem.GetMetaCollectionAsync(_mappedFileSystemPath, resourcePath);

    // A null value deletes the property file.
    public Task RemovePropertyAsync(ResourcePath resourcePath, string propertyName)
        => FileSystem.SetPropertyValueAsync(_mappedFileSystemPath, resourcePath, propertyName, null);

    /// <summary>
    /// The creation-date, read-only and hidden setters run synchronously and return a completed
    /// task.
    /// </summary>
    public Task SetCreationDateAsync(ResourcePath resourcePath, DateTime creationDate)
    {
        FileSystem.SetCreationDate(_mappedFileSystemPath, resourcePath, creationDate);
        return Task.CompletedTask;
    }

    public Task SetReadOnlyAsync(ResourcePath resourcePath, bool value)
    {
        FileSystem.SetReadOnly(_mappedFileSystemPath, resourcePath, value);
        return Task.CompletedTask;
    }

    public Task SetHiddenAsync(ResourcePath resourcePath, bool value)
    {
        FileSystem.SetHidden(_mappedFileSystemPath, resourcePath, value);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Versions come back ordered by VersionNumber because the result is a SortedList. The property
    /// directory is derived from the file's disk path, not from the repository path.
    /// </summary>
    public Task<SortedList<VersionNumber, IVersionInfo>> GetAllVersionsAsync(EntryPath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(_mappedFileSystemPath, resourcePath);
        return VersioningMethods.GetAllVersionsAsync(fileSystemPath, FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, false));
    }
}
