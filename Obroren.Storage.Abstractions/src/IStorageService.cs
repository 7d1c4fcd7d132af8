using Obroren.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Storage.Abstractions;



/// <summary>
/// Provides a read-write and versioning service for a location.
/// </summary>
/// <remarks>
/// This interface should be implemented when servicing a storage location. It offers
/// the calls that are expected to maintain the version integrity of stored data.
/// </remarks>
public interface IStorageService
{

    /// <summary>
    /// Receives the logger and an untyped settings map; each implementation decides which keys it
    /// reads and what value types it expects under them.
    /// </summary>
    void InitilizeStorage(ILogger logger, Dictionary<string, object> settings);
    /// <summary>
    /// Verifies that a feature is supported for a given repository type.
    /// </summary>
    /// <param name="path">The path to the repository.</param>
    /// <returns>True if the feature is supported for the repository.</returns>
    bool IsRepositorySupport(ContainerPath path, RepositoryFeature feature);

    /// <summary>
    /// Create a new Documentation.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <remarks>
    /// This method creates an empty file.
    /// Used by Workspace controller
    ///  - To allocate filepath for process e.g. file::create
    ///  - HttpDocumentBackgroundWriter::WriteStreamToMemoryStreamAtBackground
    /// </remarks>
    Task CreateFileAsync(EntryPath resourcePath, byte[] content);

    /// <summary>
    /// Create an empty Documentation.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <param name="tempFilePath">The file system location of the work copy.</param>
    /// <remarks>
    /// This method creates an empty file from a temp/cached file.
    /// </remarks>
    Task CreateFileAsync(EntryPath resourcePath, string tempFilePath);

    /// <summary>
    /// Create an empty Documentation.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <remarks>
    /// This method creates an empty file.
    /// </remarks>
    Task CreateFileAsync(EntryPath resourcePath);

    /// <summary>
    /// Create a serialized work copy of a document resource.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <param name="versionNumber">Null if not using the version-control feature; versionNumber will defined when the feautre is implemented.</param>
    /// <returns>Version number of resource</returns>
    /// <remarks>
    /// This method creates an empty Documentation:
    /// - If the resource already has any version, Obroren creates serailized Workspace Copy from the latest version Number.
    /// - If not, it creates serialized Workspace Copy from work_space_version_numer "0.0.0" with empty content.
    /// </remarks>
    Task CreateWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber? versionNumber);
    /// <summary>
    /// Update a work copy of a resource from binary data.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <param name="fileContent">The binary data of the resource.</param>
    /// <remarks>
    /// This method copies the binary content put to the resource to the memory as a byte array.
    ///
    /// If the underlying resource does not exist, exception will be thrown,
    /// otherwise it is updated. Only Documents are supported.
    /// </remarks>
    Task WriteWorkspaceCopyAsync(EntryPath resourcePath, byte[] fileContent);

    /// <summary>
    /// Update a work copy of a resource from a file.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <param name="tempFilePath">The work file being put to the service.</param>
    /// <remarks>
    /// This method copies the binary content from the temp file to the current_file
    ///
    /// If the underlying resource does not exist, exception will be thrown,
    /// otherwise it is updated. Only Documents are supported.
    /// </remarks>
    Task WriteWorkspaceCopyAsync(EntryPath resourcePath, string tempFilePath);

    /// <summary>
    /// Indicates that the workspace copy must save to file system.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being put to the WebDAV service.</param>
    /// <param name="newVersionNumber">Version number that must be calcuate by workspace controller.</param>
    /// <param name="publishedBy">String parsed from the Authorization</param>
    /// <param name="comment">Comment on this published resource.</param>
    /// <param name="status">Publish status of this resource. (specific=[true(published), false(unpublished), null] </param>
    /// <param name="keepOld">keepOld must be kepted?</param>
    /// <remarks>
    /// This method serializes Workspace version_0.0.0 to actual version file. <br />
    ///
    /// This method sets below published informations into Extended attribute.
    /// <ul>
    /// <li>publisehd_old_version</li>
    /// <li>published_by</li>
    /// <li>published_on</li>
    /// <li>published_comment</li>
    /// <li>publish_status</li>
    /// <li>old_versions_saved</li>
    /// </ul>
    ///
    /// </remarks>
    Task PublishWorkspaceCopyAsync(EntryPath resourcePath, VersionNumber newVersionNumber, string publishedBy,
        string? comment, string? status, bool keepOld);

    /// <summary>
    /// Delete a workspace workspace copy of a resource from a file.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the resource being deleted from the WebDAV service.</param>
    /// <remarks>
    ///
    /// After deleting the workspace copy, defaul_version will be set by scan workspace directory.
    /// <br />
    /// THIS DELETE OPERATION IS ATOMIC.
    ///
    /// </remarks>
    Task DeleteWorkspaceCopyAsync(EntryPath resourcePath);
    /// <summary>
    /// Delete a collection described physically by the file path.
    /// </summary>
    /// <param name="resourcePath">The resource to delete.</param>
    /// <param name="recursive">If <see langword="true"/> sub items are also deleted.</param>
    /// <remarks>
    /// If <paramref name="recursive"/> is <see langword="false"/> only empty collection may be deleted.
    /// </remarks>
    Task DeleteCollectionAsync(ContainerPath resourcePath, bool recursive);


    /// <summary>
    /// Read the content of a meta file (wokspace/verison) to memory as byte Array.
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the Documentation.</param>
    /// <param name="versionNumber">The version number of Document. If <paramref name="versionNumber"/> is null, it reads the workspace copy</param>
    /// <param name="startByte">The start position of the content in the Documentation to get</param>
    /// <param name="endByte">The end position of the contont in the Documentation to get.</param>
    /// <returns>A byte array of the content.</returns>
    /// <remarks>
    /// If <paramref name="startByte"/> is null, method assumes that you are requesting to get entire content.
    /// If <paramref name="endByte"/> is null, method assumes that you are requesting to get the rest of content from the start position.
    ///
    /// Use case:
    /// - Controller must read the content of Documentation be unsing this method.
    /// - It supports both fully and partial read.
    /// </remarks>
    Task<byte[]> ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte);

    /// <summary>
    /// Read the content of a meta file (wokspace/verison) and write to a stream
    /// </summary>
    /// <param name="resourcePath">The resource path object that refers to the Documentation.</param>
    /// <param name="versionNumber">The version number of Document. If <paramref name="versionNumber"/> is null, it reads the workspace copy</param>
    /// <param name="startByte">The start position of the content in the Documentation to get</param>
    /// <param name="endByte">The end position of the contont in the Documentation to get.</param>
    /// <param name="stream">The stream to which must be written</param>
    /// <remarks>
    /// If <paramref name="startByte"/> is null, method assumes that you are requesting to get entire content.
    /// If <paramref name="endByte"/> is null, method assumes that you are requesting to get the rest of content from the start position.
    ///
    /// Use case:
    /// - Controller must read the content of Documentation be unsing this method.
    /// - It supports both fully and partial read.
    /// </remarks>
    Task ReadResourceContentAsync(EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte, Stream stream);


    /// <summary>
    /// Create an empty collection.
    /// </summary>
    /// <param name="resourcePath">The file path object that refers to the file being put to the WebDAV service.</param>
    /// <remarks>
    /// Creates an empty collection if one does not exist. Invoking the method for a collection that already
    /// exists has no effect as a collection should have no content anyway.
    /// </remarks>
    Task CreateCollectionAsync(ContainerPath resourcePath);

    /// <summary>
    /// The caller supplies only the parent, so the returned path is the only way to learn the name
    /// the implementation chose.
    /// </summary>
    Task<ContainerPath> CreateAutoNamedCollectionAsync(ContainerPath parentPath);

    /// <summary>
    /// Removes a single document entry; collections are removed through DeleteCollectionAsync,
    /// which takes the recursive flag.
    /// </summary>
    Task DeleteFileAsync(EntryPath resourcePath);

    /// <summary>
    /// Query if a resource exists.
    /// </summary>
    /// <param name="resourcePath">The path object of the resource.</param>
    /// <returns>An enumeration value indicating wheter url exists as <see langword="ExistResult.CollectionExists">collection</see>,
    /// <see langword="ExistResult.EntryExists">entry</see> or
    /// <see langword="ExistResult.DoesNotExist">not at all</see>.</returns>
    Task<ExistResult> IsExistsAsync(ResourcePath resourcePath);

    /// <summary>
    /// Entry-only form of IsExistsAsync, taking an EntryPath and returning a plain flag instead of
    /// an ExistResult.
    /// </summary>
    Task<bool> IsEntryExistsAsync(EntryPath resourcePath);

    /// <summary>
    /// Collection-only form of IsExistsAsync for a ContainerPath.
    /// </summary>
    Task<bool> IsCollectionExistsAsync(ContainerPath resourcePath);

    /// <summary>
    /// The target is given as a parent collection plus a name, so one call can both relocate and
    /// rename. The source may be an entry or a collection, since it is typed as ResourcePath.
    /// </summary>
    Task MoveAsync(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, string tempLocation);

    /// <summary>
    /// Same target shape as MoveAsync; CopyOptions carries the caller's choices about how the copy
    /// is made.
    /// </summary>
    Task CopyAsync(ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName, CopyOptions options, string tempLocation);

    /// <summary>
    /// The info comes wrapped in a Functional.Result, so callers must check for the failure case
    /// before using the value.
    /// </summary>
    Task<Functional.Result<IResourceInfo>> GetResourceInfoAsync(ResourcePath resourcePath);

    /// <summary>
    /// The Get*Async list methods return every child in one list. The Enumerate*Async variants
    /// below yield children one at a time and accept a cancellation token.
    /// </summary>
    Task<IList<ResourcePath>> GetSubItemsAsync(ContainerPath collectionPath);

    /// <summary>
    /// Only child collections, typed as ContainerPath.
    /// </summary>
    Task<IList<ContainerPath>> GetSubCollectionsAsync(ContainerPath collectionPath);

    /// <summary>
    /// Only child documents, typed as EntryPath.
    /// </summary>
    Task<IList<EntryPath>> GetSubEntriesAsync(ContainerPath collectionPath);

    /// <summary>
    /// Streaming counterpart of GetSubItemsAsync; cancelling the token lets a caller stop partway
    /// through a large collection.
    /// </summary>
    IAsyncEnumerable<ResourcePath> EnumerateSubItemsAsync(ContainerPath collectionPath, CancellationToken cancellationToken);

    IAsyncEnumerable<ContainerPath> EnumerateSubCollectionsAsync(ContainerPath collectionPath, CancellationToken cancellationToken);

    IAsyncEnumerable<EntryPath> EnumerateSubEntriesAsync(ContainerPath collectionPath, CancellationToken cancellationToken);

    /// <summary>
    /// Get dynamic property of a collection or an resource.
    /// </summary>
    /// <param name="resourcePath">The file path object that refers to the file being put to the WebDAV service.</param>
    /// <param name="propertyName">The name of the property to get.</param>
    Task<string> GetPropertyValueAsync(ResourcePath resourcePath, string propertyName);

    /// <summary>
    /// Single-value counterpart of GetPropertyValueAsync. Properties that hold several values under
    /// one name use the list pair below.
    /// </summary>
    Task SetPropertyValueAsync(ResourcePath resourcePath, string propertyName, string value);

    /// <summary>
    /// List form for a property holding several string values under one name.
    /// </summary>
    Task<IList<string>> GetPropertyValuesAsync(ResourcePath resourcePath, string propertyName);

    /// <summary>
    /// Takes the whole list for the named property, so callers pass every value they want stored in
    /// one call.
    /// </summary>
    Task SetPropertyValuesAsync(ResourcePath resourcePath, string propertyName, IList<string> values);

    /// <summary>
    /// Get all the property of a collection or an resource as a property name-value dictionary.
    /// </summary>
    /// <param name="resourcePath">The file path object that refers to the file being put to the WebDAV service.</param>
    Task<Dictionary<string, object>> GetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName);

    /// <summary>
    /// Stores a name-keyed dictionary under one property; GetPropertyKeyValueCollectionAsync reads
    /// it back.
    /// </summary>
    Task SetPropertyKeyValueCollectionAsync(ResourcePath resourcePath, string propertyName, Dictionary<string, object> value);
    /// <summary>
    /// Each meta entry is a dictionary stored under metaName.
    /// </summary>
    Task<Dictionary<string, object>> GetMetaAsync(ResourcePath resourcePath, string metaName);

    /// <summary>
    /// Takes the full dictionary for metaName in one call.
    /// </summary>
    Task SetMetaAsync(ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues);

    /// <summary>
    /// Returns every meta entry of the resource, keyed by its meta name, each holding its own
    /// dictionary.
    /// </summary>
    Task<Dictionary<string, Dictionary<string, object>>> GetAllMetaAsync(ResourcePath resourcePath);

    /// <summary>
    /// The built-in property names are listed in PropertyName.
    /// </summary>
    Task RemovePropertyAsync(ResourcePath resourcePath, string propertyName);

    /// <summary>
    /// Back ends may not offer the attribute setters below; IsRepositorySupport with
    /// SetCreationDate, SetReadOnlyAttribute or SetHiddenAttribute reports whether they do.
    /// </summary>
    Task SetCreationDateAsync(ResourcePath resourcePath, DateTime creationDate);

    Task SetReadOnlyAsync(ResourcePath resourcePath, bool value);

    Task SetHiddenAsync(ResourcePath resourcePath, bool value);

    /// <summary>
    /// The SortedList orders entries by its VersionNumber keys, so iteration follows that type's
    /// ordering rather than the order in which versions were published.
    /// </summary>
    Task<SortedList<VersionNumber, IVersionInfo>> GetAllVersionsAsync(EntryPath resourcePath);

}
