/*
 * Declares the back end that a WebDAV server calls for storage and policy: existence checks,
 * resource info, copy, move, delete, collection creation, locks, check-in and check-out, versions,
 * content, access control, metadata, search and previews. Every member takes the caller's
 * ClaimsPrincipal except the four properties, GetTempFileLocation, MimeLookUp and one
 * ResourceExistsAsync overload, so an implementation can answer differently for each user.
 * Operations that work only on files take an IDavEntryPath, those that work only on folders take
 * an IDavCollectionPath, and IDavResourcePath is taken where either kind works.
 */
#pragma warning disable format

namespace Obroren.WebDAV.Abstractions;

using System.Security.Claims;
using Obroren.Functional;

public interface IDAVImplementor
{
    #region Properties

    string ServerName { get; }
    /// <summary>
    /// Header values are returned as single strings, so the implementor formats the header text
    /// itself.
    /// </summary>
    string AllowHeader { get; }
    string PublicHeader { get; }
    string BuildInAdminRole { get; }

    #endregion        

    string GetTempFileLocation();

    /// <summary>
    /// Takes only a path and no user, so the MIME type must come from the path alone.
    /// </summary>
    string MimeLookUp(IDavResourcePath resourcePath);
    
    /// <summary>
    /// Unlike the next overload, this one takes no user, so its answer cannot depend on who asks.
    /// </summary>
    Task<ExistResult> ResourceExistsAsync(IDavResourcePath resourcePath);
    Task<ExistResult> ResourceExistsAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);
    Task<Result<IDavResourceInfo>> GetResourceInfoAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);

    Task<string> CheckInResource(ClaimsPrincipal currentUser, IDavEntryPath resourcePath, CancellationToken cancellationToken);
    Task<string> CheckOutResource(ClaimsPrincipal currentUser, IDavEntryPath resourcePath, CancellationToken cancellationToken);

    /// <summary>
    /// Both copies give the destination as a parent collection plus targetResourceName and return
    /// an IDavResourceInfo; copyOptions chooses whether ACEs, metadata, sub-items and versions come
    /// along.
    /// </summary>
    Task<IDavResourceInfo> CopyDirectoryAsync(ClaimsPrincipal currentUser, IDavCollectionPath sourcePath, IDavCollectionPath targetPath, string targetResourceName, IResourceCopyOptions copyOptions);
    Task<IDavResourceInfo> CopyFileAsync(ClaimsPrincipal currentUser, IDavEntryPath sourcePath, IDavCollectionPath targetPath, string targetResourceName, IResourceCopyOptions copyOptions);

    Task DeleteResourceAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, CancellationToken cancellationToken);
    Task CreateCollectionAsync(ClaimsPrincipal currentUser, IDavCollectionPath resourcePath);

    /// <summary>
    /// Moves split the destination the same way and return a path of the same kind as the source;
    /// overWrite is passed through to the implementation.
    /// </summary>
    Task<IDavCollectionPath> MoveCollectionAsync(ClaimsPrincipal currentUser, IDavCollectionPath sourcePath, IDavCollectionPath targetpath, string targetName, bool overWrite);
    Task<IDavEntryPath> MoveEntryAsync(ClaimsPrincipal currentUser, IDavEntryPath sourcePath, IDavCollectionPath targetpath, string targetName, bool overWrite);

    Task<IDavLockInfo> GetLockInfoAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);
    /// <summary>
    /// Lock timeouts are in seconds; LockResourceAsync also takes a depth, while RefreshLockAsync
    /// instead needs the token of the existing lock.
    /// </summary>
    Task LockResourceAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, int lockTimeOutInSecond, DepthType depthType, CancellationToken cancellationToken);
    Task RefreshLockAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, int lockTimeOutInSecond, string existingLockToken);

    /// <summary>
    /// Content to store arrives as a path to a file, not as a stream; only StoreNewResourceAsync
    /// also takes overWrite and a description.
    /// </summary>
    Task StoreResourceVersionAsync(ClaimsPrincipal currentUser, IDavEntryPath entryPath, string tempFilePath, string versionComment);
    Task StoreNewResourceAsync(ClaimsPrincipal currentUser, IDavEntryPath entryPath, string tempFilePath, bool overWrite, string description, string versionComment);

    /// <summary>
    /// SortedList orders versions by label using the default string comparer, so labels 1.10 and
    /// 1.9 come out with 1.10 first; keys must be unique, or SortedList.Add throws.
    /// </summary>
    Task<SortedList<string, IDavVersionInfo>> GetVersionsAsync(ClaimsPrincipal currentUser, IDavEntryPath entryPath);
    
    Task RestoreAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);

    Task UnCheckoutAsync(ClaimsPrincipal currentUser, IDavEntryPath resourcePath);
    Task EnableVersionControlAsync(ClaimsPrincipal currentUser, IDavEntryPath entryPath);

    /// <summary>
    /// Content is written into the responseStream supplied by the caller rather than returned.
    /// </summary>
    Task GetContentAsync(ClaimsPrincipal currentUser, IDavEntryPath entryPath, Dictionary<string, string> getRequestParameters, Stream responseStream);

    Task<IEnumerable<string>> GetCurrentUserPrivilegeSetAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);
    Task SetAccessControlListAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, IACEData[] AccessControlElementList);
    Task<IEnumerable<IACE>> GetAccessControlListAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);
    Task<IEnumerable<IDavPrivilege>> GetSupportedPrivilegeSet(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);

    /// <summary>
    /// Each inner dictionary has the same type as the one GetMetaAsync returns for a single
    /// metaName and SetMetaAsync accepts.
    /// </summary>
    Task<Dictionary<string, Dictionary<string, object>>> GetMetaAllAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);
    Task<Dictionary<string, object>> GetMetaAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, string metaName);

    Task<string> GetDescriptionAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);
    Task<string> GetOwnerAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);

    /// <summary>
    /// These return IAsyncEnumerable, so children are yielded one at a time and the token can stop
    /// enumeration part way.
    /// </summary>
    IAsyncEnumerable<IDavResourcePath> GetSubResourcePathsAsync(ClaimsPrincipal currentUser, IDavCollectionPath resourcePath, CancellationToken cancellationToken);
    IAsyncEnumerable<IDavResourceInfo> GetSubResourceInfosAsync(ClaimsPrincipal currentUser, IDavCollectionPath resourcePath, CancellationToken cancellationToken);
    IAsyncEnumerable<IDavResourceInfo> GetSubCollectionInfosAsync(ClaimsPrincipal currentUser, IDavCollectionPath resourcePath, CancellationToken cancellationToken);

    Task SetHiddenAttributeAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, bool isHidden);
    Task SetReadOnlyAttributeAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, bool isReadOnly);
    Task SetCreationDateAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, DateTime newCreationDate);

    Task SetDescriptionAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, string newDescription);
    Task SetOwnerAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, string newOwner);
    Task SetCutOffAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, DateTime cutOffDate);
    Task RemoveCutOffAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath);

    Task RemoveMetaAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, string metaName);
    Task SetMetaAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues);

    IAsyncEnumerable<IDavResourceInfo> SearchAsync(ClaimsPrincipal currentUser, IDavCollectionPath searchScope, DavSearchParameters davSearchParameters, CancellationToken cancellationToken);

    Task UnLockAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath, string lockToken, CancellationToken cancellationToken);

    Task<byte[]> GetPreviewContent(ClaimsPrincipal currentUser, IDavEntryPath davEntryPath, string versionLabel, string previewType);

    /// <summary>
    /// Synchronous, unlike most members, and takes no path.
    /// </summary>
    IEnumerable<string> ExistingRepos(ClaimsPrincipal currentUser);

}
#pragma warning restore format
