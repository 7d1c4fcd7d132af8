/*
 * Maps resource paths onto a directory tree under a mapped root and keeps each item's properties
 * as separate files in a property directory beside it. Plain properties are stored as dot-prefixed
 * files, "meta." properties keep their names, and key-value collections are saved as small XML
 * documents. Versioning uses files in the same directory: "000.000.000.ver" is the workspace copy,
 * and older versions are kept as "<version>.ver". The version metadata itself is written through
 * VersioningMethods. Publishing copies the workspace copy over the live file, so a workspace copy
 * has to be created or written before PublishWorkspaceCopyAsync is called. Change checksums come
 * from creation and write timestamps plus the published version hash, and listings skip
 * directories ending in ".obroren".
 */
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.Functional;
using Obroren.HelperLibrary;
using Obroren.Storage.FileSystemBase;

using Obroren.Types;
using Resources = Obroren.Base.Properties.Resources;


using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using System.Xml.Linq;

namespace Obroren.Storage.FileSystem;
public static class FileSystem
{
    /// <summary>
    /// Copies one file into a target collection under a new name. The source must exist as a file,
    /// and the target name must be free both as a file and as a directory, so a copy never
    /// overwrites anything. The copyOptions argument is not read here.
    /// </summary>
    public static async Task CopyFileAsync(string mappedFileSystemPath, EntryPath sourcePath, ContainerPath targetCollectionPath, string targetName, CopyOptions copyOptions)
    {
        #region parameter checks
        string sourceFileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, sourcePath);
        FsIo.CheckSourcePathExists(sourceFileSystemPath);
        // A source path that exists but is not a file stops here with NotFound, so only files go
        // on to the copy.
        if (!FsIo.IsFileExists(sourceFileSystemPath))
        {
            throw new ObrorenException(HttpStatusCode.NotFound, AppErrorCode.DocumentNotFound, Resources.DocumentNotFound);
        }
        FsIo.CheckResourceName(targetName);
        string directoryPath = FsIo.GetFilePath(mappedFileSystemPath, targetCollectionPath);
        string targetPath = IOHelper.JoinFileSystemPaths(directoryPath, targetName);
        FsIo.CheckPathsAreSame(sourceFileSystemPath, targetPath);
        // Directory paths in this code carry a trailing separator (GetItemSumAsync tells
        // directories apart that way), so the separator is added before testing for a directory
        // with the target's name.
        if (FsIo.IsDirectoryExists(targetPath + FsIo.DirectorySeparatorChar))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.DirectoryAlreadyExists, Resources.DirectoryAlreadyExists);
        }
        if (FsIo.IsFileExists(targetPath))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.DirectoryAlreadyExists, Resources.DocumentAlreadyExists);
        }
        #endregion

        // The copy starts only after every check has passed, so a failed check leaves the file
        // system unchanged.
        await FsIo.CopyDocumentAsync(sourceFileSystemPath, targetPath);
    }

    /// <summary>
    /// Copies a directory under a new name in the target collection. The target path is built with
    /// a trailing separator to mark it as a directory. Sub-items are copied only when
    /// copyOptions.IncludeSubItems is set.
    /// </summary>
    public static async Task CopyDirectoryAsync(string mappedFileSystemPath, ContainerPath sourcePath, ContainerPath targetCollectionPath, string targetName, CopyOptions copyOptions)
    {
        #region parameter checks
        string sourceFileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, sourcePath);
        if (!FsIo.IsDirectoryExists(sourceFileSystemPath))
        {
            throw new ObrorenException(HttpStatusCode.NotFound, AppErrorCode.DocumentNotFound, Resources.FolderNotFound);
        }
        FsIo.CheckResourceName(targetName);
        string targetPath = IOHelper.JoinFileSystemPaths(FsIo.GetFilePath(mappedFileSystemPath, targetCollectionPath), targetName) + FsIo.DirectorySeparatorChar;
        FsIo.CheckPathsAreSame(sourceFileSystemPath, targetPath);
        // The trailing separator is trimmed so that a file with the same name as the target is
        // found and rejected.
        if (FsIo.IsFileExists(targetPath.TrimEnd(FsIo.DirectorySeparatorChar)))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.DirectoryAlreadyExists, Resources.DocumentAlreadyExists);
        }
        if (FsIo.IsDirectoryExists(targetPath))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.DirectoryAlreadyExists, Resources.DirectoryAlreadyExists);
        }
        #endregion

        await FsIo.CopyDirectoryAsync(sourceFileSystemPath, targetPath, copyOptions.IncludeSubItems);
    }

    /// <summary>
    /// Tries up to 100 random names under parentPath and creates the directory with the first name
    /// that is not already taken. After 100 taken names it raises InternalServerError. The
    /// existence check and the creation are separate steps.
    /// </summary>
    public static async Task<ContainerPath> CreateAutoNamedDirectoryAsync(string mappedFileSystemPath, Guid id, ContainerPath parentPath)
    {
        int i = 0;
        while (i < 100)
        {
            ContainerPath newContainerPath = parentPath.AppendCollectionName(FsIo.GetRandomFileName());
            ExistResult pathStatus = FsIo.IsPathExists(FsIo.GetFilePath(mappedFileSystemPath, newContainerPath));
            // Any existence status above zero counts as taken, so the counter moves on to the next
            // random name.
            if (pathStatus > 0)
            {
                i++;
                continue;
            }
            return await CreateDirectoryAsync(mappedFileSystemPath, id, newContainerPath);
        }
        throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.DirectoryCannotBeCreated, "Autonamed collection cannot be generated.");
    }

    /// <summary>
    /// Creates the directory and then stores the id as the "id" property. SetPropertyValueAsync
    /// creates the property directory on demand, so a new container always gets one.
    /// </summary>
    public static async Task<ContainerPath> CreateDirectoryAsync(string mappedFileSystemPath, Guid id, ContainerPath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        FsIo.CreateDirectory(fileSystemPath);
        await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id", id.ToString());
        return resourcePath;
    }

    /// <summary>
    /// Creates a file from an existing temp file. The content is copied without overwrite, then the
    /// id is stored, then the content is hashed. A non-empty hash is recorded as the first version,
    /// marked as published, with empty creator, comment and status.
    /// </summary>
    public static async Task CreateFileAsync(string mappedFileSystemPath, Guid id, EntryPath resourcePath, string tempFilePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        if (!FsIo.IsFileExists(tempFilePath))
        {
            throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.General, Resources.TempFileCannotbeFound);
        }
        await FsIo.FileCopyAsync(tempFilePath, fileSystemPath, overwrite: false);
        await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id", id.ToString());

        // Hashing runs after the copy so that it covers the content actually stored at the target
        // path.
        string hash = await FsIo.ComputeHashAsync(fileSystemPath);
        if (hash.Length > 0)
        {
            await VersioningMethods.WriteVersionInfoAsync(FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, createIfnoExists: true), true, VersionNumber.First, string.Empty, string.Empty, string.Empty, hash);
        }
    }

    /// <summary>
    /// Does the same as the temp-file overload, but the content comes from a byte buffer. It writes
    /// the id property and, when the hash is non-empty, the first published version info.
    /// </summary>
    public static async Task CreateFileAsync(string mappedFileSystemPath, Guid id, EntryPath resourcePath, byte[] content)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        await FsIo.WriteFileContentFromBufferAsync(fileSystemPath, content);
        await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id", id.ToString());

        string hash = await FsIo.ComputeHashAsync(fileSystemPath);
        if (hash.Length > 0)
        {
            await VersioningMethods.WriteVersionInfoAsync(FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, createIfnoExists: true), true, VersionNumber.First, string.Empty, string.Empty, string.Empty, hash);
        }
    }

    /// <summary>
    /// Creates an empty file and stores only its id. Unlike the other overloads it writes no
    /// version info.
    /// </summary>
    public static async Task CreateFileAsync(string mappedFileSystemPath, Guid id, EntryPath resourcePath)
    {
        await FsIo.WriteEmptyFileAync(FsIo.GetFilePath(mappedFileSystemPath, resourcePath));
        await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id", id.ToString());
    }

    /// <summary>
    /// Serialises values as an XML document whose root element is named after the property, with
    /// one child element per key. Null values are dropped, so they come back as missing keys. For
    /// example, propertyName "meta.x" with {a: 1, b: null} is stored as
    /// &lt;meta.x&gt;&lt;a&gt;1&lt;/a&gt;&lt;/meta.x&gt;. Each value is stored through ToString and
    /// is read back as a string.
    /// </summary>
    public static async Task SetKeyValueCollectionAsync(string mappedFileSystemPath, ResourcePath resourcePath, string propertyName, Dictionary<string, object?> values)
    {
        XDocument propertyDoc = XDocument.Parse("<" + propertyName + " />");
        if (propertyDoc.Root == null)
        {
            throw new Exception("xml root node not found.");
        }

        foreach (var kv in values)
        {
            object? val = kv.Value;
            if (val != null)
            {
                XElement el = new(XName.Get(kv.Key));
                el.SetValue(val.ToString() ?? string.Empty);
                propertyDoc.Root.Add(el);
            }
        }
        await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, propertyName, propertyDoc.ToString());
    }

    /// <summary>
    /// Writes a property file, or deletes it when fileContent is null. The property path is
    /// resolved with creation on, so the property directory is created even when the call only
    /// deletes.
    /// </summary>
    public static async Task SetPropertyValueAsync(string mappedFileSystemPath, ResourcePath resourcePath, string propertyName, string? fileContent)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        string propertyFilePath = GetPropertyFilePath(fileSystemPath, propertyName, true);
        if (fileContent == null)
        {
            await FsIo.DeleteFileDelayedAsync(propertyFilePath);
        }
        if (fileContent != null)
        {
            await FsIo.WriteAllTextAsync(propertyFilePath, fileContent);
        }
    }

    /// <summary>
    /// Reads a property as a list of lines split on "\n", with empty lines dropped. A missing
    /// property gives an empty list.
    /// </summary>
    public static async Task<IList<string>> GetPropertyValuesAsync(string mappedFileSystemPath, ResourcePath resourcePath, string propertyName)
    {
        string? fileContent = await GetPropertyValueAsync(mappedFileSystemPath, resourcePath, propertyName);
        if (fileContent == null)
        {
            return new List<string>();
        }
        return new List<string>(fileContent.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Collects every "meta.*" file in the item's property directory into a dictionary keyed by
    /// file name. Each file is parsed as a key-value collection, and files that are missing or
    /// empty are skipped. Because these names start with "meta.", GetPropertyFilePath keeps them as
    /// they are, so the lookup finds the same files. A missing property directory gives an empty
    /// result.
    /// </summary>
    public static async Task<Dictionary<string, Dictionary<string, object?>>> GetMetaCollectionAsync(string mappedFileSystemPath, IResourcePath resourcePath)
    {
        string propertyDirectoryPath = FsIo.GetPropertyDirectoryPath(mappedFileSystemPath, resourcePath, false);
        Dictionary<string, Dictionary<string, object?>> metaDataCollectionData = new();
        if (!FsIo.IsDirectoryExists(propertyDirectoryPath))
        {
            return metaDataCollectionData;
        }
        List<string> metaFilePathes = FsIo.GetFileList(propertyDirectoryPath, "meta.*");
        foreach (string metaFilePath in metaFilePathes)
        {
            string metaName = FsIo.GetFileName(metaFilePath);
            Dictionary<string, object?>? meta = await GetKeyValueCollectionAsync(mappedFileSystemPath, resourcePath, metaName);
            if (meta != null)
            {
                metaDataCollectionData.Add(metaName, meta);
            }
        }
        return metaDataCollectionData;
    }

    /// <summary>
    /// Parses the XML written by SetKeyValueCollectionAsync. Missing or empty content gives null.
    /// Each child element of the root becomes one entry, keyed by its local name and holding its
    /// text value. Two children with the same name make Dictionary.Add throw.
    /// </summary>
    public static async Task<Dictionary<string, object?>?> GetKeyValueCollectionAsync(string mappedFileSystemPath, IResourcePath resourcePath, string propertyName)
    {
        string? xmlContent = await GetPropertyValueAsync(mappedFileSystemPath, resourcePath, propertyName);
        if (string.IsNullOrEmpty(xmlContent))
        {
            return null;
        }

        Dictionary<string, object?> dict = new();
        XDocument propertyDoc = XDocument.Parse(xmlContent);
        if (propertyDoc.Root == null)
        {
            throw new Exception("xml root node not found.");
        }

        foreach (XElement element in propertyDoc.Root.Elements())
        {
            dict.Add(element.Name.LocalName, element.Value);
        }
        return dict;
    }

    public static async Task<string?> GetPropertyValueAsync(string mappedFileSystemPath, IResourcePath resourcePath, string propertyName)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        // Passing false means reading a property never creates the property directory.
        string propertyFilePath = GetPropertyFilePath(fileSystemPath, propertyName, false);
        if (!FsIo.IsFileExists(propertyFilePath))
        {
            return null;
        }

        return await FsIo.ReadAllTextAsync(propertyFilePath);
    }

    /// <summary>
    /// Deletes the collection's property directory first and then the directory itself, both
    /// recursively.
    /// </summary>
    public static async Task DeleteCollectionAsync(string mappedFileSystemPath, ContainerPath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        await FsIo.DeleteDirectoryAsync(FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, false), recursive: true);
        await FsIo.DeleteDirectoryAsync(fileSystemPath, true);
    }

    /// <summary>
    /// Deletes the file's property directory, which holds its properties and version files, and
    /// then the file.
    /// </summary>
    public static async Task DeleteFileAsync(string mappedFileSystemPath, EntryPath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        await FsIo.DeleteDirectoryAsync(FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, false), true);
        await FsIo.DeleteFileDelayedAsync(fileSystemPath);
    }

    /// <summary>
    /// Builds a property path prefixed with the current local time, formatted with invariant
    /// culture and including the "zz" UTC offset. Because the prefix does not start with "meta.",
    /// GetPropertyFilePath adds a leading dot to the result.
    /// </summary>
    private static string GetPropertyBackUpFilePath(string fileSystemPath, string propertyName)
    {
        string date = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-sszz", CultureInfo.InvariantCulture);
        return GetPropertyFilePath(fileSystemPath, date + "." + propertyName, true);
    }

    /// <summary>
    /// Maps a property name to its file in the property directory. Names that already start with
    /// "." are rejected. Names starting with "meta." (in any case) are kept as they are, and every
    /// other name gets a leading dot. For example, "id" becomes ".id" and "meta.tags" stays
    /// "meta.tags", which is why the "meta.*" listings find only meta properties.
    /// </summary>
    private static string GetPropertyFilePath(string fileSystemPath, string propertyName, bool createIfnoExists)
    {
        if (propertyName.StartsWith("."))
        {
            throw new ArgumentException(Resources.PropertyNameCannotBeStartWithDot, nameof(propertyName));
        }

        if (!propertyName.StartsWith("meta.", StringComparison.OrdinalIgnoreCase))
        {
            propertyName = "." + propertyName;
        }

        string propertyDirectoryPath = FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, createIfnoExists: createIfnoExists);
        return IOHelper.JoinFileSystemPaths(propertyDirectoryPath, propertyName);
    }

    /// <summary>
    /// Returns a change checksum and the published version hash. The checksum hashes a string of
    /// five bracketed parts: content timestamps, the desc and owner property file timestamps, the
    /// concatenated meta file timestamps, and the published hash. For a file with only content it
    /// looks like "[C,W],[],[],[],[h]". Any restamp or republish therefore changes the checksum.
    /// </summary>
    internal static async Task<(string checksum, string checksumPublishedOnlyItems)> GetItemSumAsync(string fileSystemPath)
    {
        string descDates = string.Empty;
        string ownerDates = string.Empty;
        string metaDates = string.Empty;

        // Whether the path is a directory is decided only by its trailing separator, not by
        // looking at the file system.
        bool isDirectory = fileSystemPath.EndsWith(FsIo.DirectorySeparatorChar);
        string contentDates = isDirectory ? GetDirectoryDateSum(fileSystemPath) : GetFileDateSum(fileSystemPath);

        string publishedVersionHash = string.Empty;

        string propertyDir = FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, false);
        if (FsIo.IsDirectoryExists(propertyDir))
        {
            string descFileName = GetPropertyFilePath(fileSystemPath, "desc", false);
            if (FsIo.IsFileExists(descFileName))
            {
                descDates = GetFileDateSum(descFileName);
            }

            string ownerFileName = GetPropertyFilePath(fileSystemPath, "owner", false);
            if (FsIo.IsFileExists(ownerFileName))
            {
                ownerDates = GetFileDateSum(ownerFileName);
            }

            List<string> metaFiles = FsIo.GetFileList(propertyDir, "meta.*");
            foreach (string metaFile in metaFiles)
            {
                // Meta timestamps are joined with no separator, in the order GetFileList returns
                // them.
                metaDates += GetFileDateSum(metaFile);
            }
            // Only files have a published version, so directories leave the last bracket empty.
            if (!isDirectory)
            {
                IVersionInfo publishedVersionInfo = await VersioningMethods.GetPublishedVersionInfoAsync(fileSystemPath, propertyDir);
                publishedVersionHash = publishedVersionInfo.CheckSum;
            }
        }

        string xml = $"[{contentDates}],[{descDates}],[{ownerDates}],[{metaDates}],[{publishedVersionHash}]";
        return (StringOperations.GetStringHash(xml), publishedVersionHash);
    }

    private static string GetFileDateSum(string filePath)
    {
        (DateTime lastWriteTime, DateTime creationTime, _, _, _) = FsIo.GetFileInfo(filePath);
        // Creation ticks come first, then last-write ticks, joined by a comma, for example "C,W"
        // where both are invariant culture tick counts. Restamping either time changes the
        // checksum.
        return creationTime.Ticks.ToString(CultureInfo.InvariantCulture) + "," + lastWriteTime.Ticks.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only the creation time counts for a directory. Its last write time is ignored, so adding or
    /// removing children does not change its own date sum.
    /// </summary>
    private static string GetDirectoryDateSum(string dirPath)
    {
        (_, DateTime creationTime, _, _) = FsIo.GetDirectoryInfo(dirPath);
        return creationTime.Ticks.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Lists containers first and then entries.
    /// </summary>
    public static IList<ResourcePath> GetSubItems(string mappedFileSystemPath, ContainerPath collectionPath)
    {
        List<ResourcePath> list = new();
        list.AddRange(GetContainers(mappedFileSystemPath, collectionPath));
        list.AddRange(GetEntries(mappedFileSystemPath, collectionPath));
        return list;
    }

    public static IList<ContainerPath> GetContainers(string mappedFileSystemPath, ContainerPath collectionPath)
    {
        string collectionDirectoryPath = FsIo.GetFilePath(mappedFileSystemPath, collectionPath);
        List<ContainerPath> list = new();
        foreach (string dirPath in FsIo.GetDirectoryList(collectionDirectoryPath))
        {
            // Directories ending in ".obroren" hold property data and are not listed as
            // containers.
            if (!dirPath.EndsWith(".obroren", StringComparison.OrdinalIgnoreCase))
            {
                // The trailing "/" marks the relative path as a container path.
                list.Add(new ContainerPath(IOHelper.GetItemRelativePath(mappedFileSystemPath, dirPath) + "/"));
            }
        }
        return list;
    }

    public static IList<EntryPath> GetEntries(string mappedFileSystemPath, ContainerPath collectionPath)
    {
        string collectionDirectoryPath = FsIo.GetFilePath(mappedFileSystemPath, collectionPath);
        List<EntryPath> list = new();
        foreach (string filePath in FsIo.GetFileList(collectionDirectoryPath))
        {
            list.Add(new EntryPath(IOHelper.GetItemRelativePath(mappedFileSystemPath, filePath)));
        }
        return list;
    }

    /// <summary>
    /// Checks for a directory first, so an entry path that names a directory is reported as a
    /// container. A collection path with no directory behind it returns a failed NotFound result.
    /// Otherwise the file must exist.
    /// </summary>
    public static async Task<Result<IResourceInfo>> GetResourceInfoAsync(string mappedFileSystemPath, ResourcePath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        if (FsIo.IsDirectoryExists(fileSystemPath))
        {
            return await GetDirectoryInfoAsync(mappedFileSystemPath, resourcePath);
        }
        if (resourcePath.IsCollectionPath)
        {
            return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.NotFound, Resources.FolderNotFound));
        }
        if (!FsIo.IsFileExists(fileSystemPath))
        {
            return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound));
        }
        return await GetDocumentInfoAsync(mappedFileSystemPath, resourcePath);
    }

    private static async Task<Result<IResourceInfo>> GetDirectoryInfoAsync(string mappedFileSystemPath, ResourcePath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        (DateTime _, DateTime creationTime, bool hidden, bool readOnly) = FsIo.GetDirectoryInfo(fileSystemPath);
        (string etag, _) = await GetItemSumAsync(fileSystemPath);

        // A path without a trailing slash becomes a container path by appending "/".
        ContainerPath path = resourcePath.IsCollectionPath ? (ContainerPath)resourcePath : new ContainerPath(resourcePath.Value + "/");

        Guid guid;
        string? guidValue = await GetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id");
        // If the id is missing or cannot be parsed, a new GUID is generated and saved, so reading
        // info can write to disk.
        if (!Guid.TryParse(guidValue, out guid))
        {
            guid = Guid.NewGuid();
            await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id", guid.ToString());
        }
        return Result<IResourceInfo>.Ok(ResourceInfo.Container(guid, path, creationTime, hidden, readOnly, etag));
    }

    /// <summary>
    /// Builds an entry's info from file attributes, the full checksum, the published-only hash and
    /// the published version number. A missing or invalid id is replaced and persisted in the same
    /// way as for directories.
    /// </summary>
    private static async Task<Result<IResourceInfo>> GetDocumentInfoAsync(string mappedFileSystemPath, ResourcePath resourcePath)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        (DateTime lastWriteTime, DateTime creationTime, long size, bool hidden, bool readOnly) = FsIo.GetFileInfo(fileSystemPath);

        (string hash, string hashOfPublishedItemsOnly) = await GetItemSumAsync(fileSystemPath);

        IVersionInfo publishedVersionInfo = await VersioningMethods.GetPublishedVersionInfoAsync(fileSystemPath, FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, false));

        Guid guid;
        string? guidValue = await GetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id");
        if (!Guid.TryParse(guidValue, out guid))
        {
            guid = Guid.NewGuid();
            await SetPropertyValueAsync(mappedFileSystemPath, resourcePath, "id", guid.ToString());
        }
        return Result<IResourceInfo>.Ok(new ResourceInfo(guid, (EntryPath)resourcePath, creationTime, lastWriteTime, hidden, readOnly, size, hashOfPublishedItemsOnly, hash, publishedVersionInfo.VersionNumber));
    }

    /// <summary>
    /// Moves or renames a file or collection into an existing target directory. Collections are
    /// moved as one directory. For a file, the file is moved first and then its property directory,
    /// when one exists.
    /// </summary>
    public static void Move(string mappedFileSystemPath, ResourcePath sourcePath, ContainerPath targetCollectionPath, string targetName)
    {
        string sourceFileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, sourcePath);
        FsIo.CheckSourcePathExists(sourceFileSystemPath);
        FsIo.CheckResourceName(targetName);
        string targetDirectoryPath = FsIo.GetFilePath(mappedFileSystemPath, targetCollectionPath);
        if (!FsIo.IsDirectoryExists(targetDirectoryPath))
        {
            throw new ObrorenException(HttpStatusCode.NotFound, Resources.TargetDirectoryNotFound);
        }
        string? targetPath = IOHelper.JoinFileSystemPaths(targetDirectoryPath, targetName);
        if (sourcePath.IsCollectionPath)
        {
            // The separator is added so that the later checks and the directory move treat the
            // target as a directory.
            targetPath += FsIo.DirectorySeparatorChar;
        }

        FsIo.CheckPathsAreSame(sourceFileSystemPath, targetPath);
        FsIo.CheckTargetIsExists(sourceFileSystemPath, targetPath);
        if (sourcePath.IsCollectionPath)
        {
            FsIo.MoveDirectory(sourceFileSystemPath, targetPath);
        }
        else
        {
            FsIo.FileMove(sourceFileSystemPath, targetPath);
            // The source property path is worked out from the mapped path and the resource path,
            // so it can still be found after the file itself has moved.
            string sourcePropertyPath = FsIo.GetPropertyDirectoryPath(mappedFileSystemPath, sourcePath, false);
            if (FsIo.IsDirectoryExists(sourcePropertyPath))
            {
                string targetPropertyPath = FsIo.GetPropertyDirectoryPathUsingFileSystemPath(targetPath, false);
                FsIo.MoveDirectory(sourcePropertyPath, targetPropertyPath);
            }
        }
    }

    /// <summary>
    /// Reads the requested version's bytes from startByte to endByte into a buffer.
    /// </summary>
    public static async Task<byte[]?> ReadResourceContentAsync(string mappedFileSystemPath, EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte)
    {
        string path = await GetFileSystemPathAsync(mappedFileSystemPath, resourcePath, versionNumber);
        return await FsIo.ReadFileContentToBufferAsync(path, startByte, endByte);
    }

    /// <summary>
    /// Streams the same range into the caller's stream instead of returning a buffer.
    /// </summary>
    public static async Task ReadResourceContentAsync(string mappedFileSystemPath, EntryPath resourcePath, VersionNumber? versionNumber, long? startByte, long? endByte, Stream stream)
    {
        string path = await GetFileSystemPathAsync(mappedFileSystemPath, resourcePath, versionNumber);
        await FsIo.ReadContentToStreamAsync(path, startByte, endByte, stream);
    }

    /// <summary>
    /// A null or empty version selects the live file. A version equal to the published one also
    /// selects the live file. Any other version selects "&lt;version&gt;.ver" in the property
    /// directory, where &lt;version&gt; is the VersionNumber's string form. Only a path that
    /// reports ExistResult.No raises NotFound.
    /// </summary>
    private static async Task<string> GetFileSystemPathAsync(string mappedFileSystemPath, EntryPath resourcePath, VersionNumber? versionNumber)
    {
        if (versionNumber == null || versionNumber.Value.IsEmpty())
        {
            string path = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
            if (FsIo.IsPathExists(path) == ExistResult.No)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound);
            }
            return path;
        }

        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        string propertyPath = FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, false);
        IVersionInfo versionInfo = await VersioningMethods.GetPublishedVersionInfoAsync(fileSystemPath, propertyPath);
        string versionPath = versionInfo.VersionNumber == versionNumber.Value ? FsIo.GetFilePath(mappedFileSystemPath, resourcePath) : IOHelper.JoinFileSystemPaths(propertyPath, versionNumber.ToString() + ".ver");
        if (FsIo.IsPathExists(versionPath) == ExistResult.No)
        {
            throw new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound);
        }
        return versionPath;
    }

    /// <summary>
    /// The path must exist. Its creation time is then set through the UTC setter for a directory or
    /// a file, depending on the path kind.
    /// </summary>
    public static void SetCreationDate(string mappedFileSystemPath, ResourcePath resourcePath, DateTime creationDate)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
#pragma warning disable IDE0011 // Add braces
        if (FsIo.IsPathExists(fileSystemPath) == ExistResult.No)
            throw new ObrorenException(HttpStatusCode.NotFound, AppErrorCode.None, resourcePath.IsCollectionPath ? Resources.FolderNotFound : Resources.DocumentNotFound);
#pragma warning restore IDE0011 // Add braces
        if (resourcePath.IsCollectionPath)
        {
            FsIo.SetDirectoryCreationTimeUtc(fileSystemPath, creationDate);
        }
        else
        {
            FsIo.SetFileCreationTimeUtc(fileSystemPath, creationDate);
        }
    }

    /// <summary>
    /// SetReadOnly and SetHidden each pass null for the attribute they do not set.
    /// </summary>
    public static void SetReadOnly(string mappedFileSystemPath, ResourcePath resourcePath, bool value)
    {
        FsIo.SetFileSystemAttributes(FsIo.GetFilePath(mappedFileSystemPath, resourcePath), null, value);
    }

    public static void SetHidden(string mappedFileSystemPath, ResourcePath resourcePath, bool value)
    {
        FsIo.SetFileSystemAttributes(FsIo.GetFilePath(mappedFileSystemPath, resourcePath), value, null);
    }

    /// <summary>
    /// Overwrites the workspace copy "000.000.000.ver" with the buffer, creating the property
    /// directory if needed.
    /// </summary>
    public static async Task WriteWorkspaceCopyAsync(string mappedFileSystemPath, EntryPath resourcePath, byte[] fileContent)
    {
        string workspaceCopy = IOHelper.JoinFileSystemPaths(FsIo.GetPropertyDirectoryPath(mappedFileSystemPath, resourcePath, createIfnoExists: true), "000.000.000.ver");
        await FsIo.WriteFileContentFromBufferAsync(workspaceCopy, fileContent);
    }

    /// <summary>
    /// The temp file must exist, and it replaces any existing workspace copy.
    /// </summary>
    public static async Task WriteWorkspaceCopyAsync(string mappedFileSystemPath, EntryPath resourcePath, string tempFilePath)
    {
        string workspaceCopy = IOHelper.JoinFileSystemPaths(FsIo.GetPropertyDirectoryPath(mappedFileSystemPath, resourcePath, createIfnoExists: true), "000.000.000.ver");
        if (!FsIo.IsFileExists(tempFilePath))
        {
            throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.General, Resources.TempFileCannotbeFound);
        }

        await FsIo.FileCopyAsync(tempFilePath, workspaceCopy, overwrite: true);
    }

    /// <summary>
    /// Seeds the workspace copy from the live file when versionNumber is null, or from
    /// "&lt;version&gt;.ver" otherwise. A version that equals the published one is still read from
    /// its .ver file here. Both branches copy, and the branch only chooses whether an existing copy
    /// is overwritten.
    /// </summary>
    public static async Task CreateWorkspaceCopyAsync(string mappedFileSystemPath, EntryPath resourcePath, VersionNumber? versionNumber)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        string propertyPropertyPath = FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, createIfnoExists: true);
        string workspaceCopyPath = IOHelper.JoinFileSystemPaths(propertyPropertyPath, "000.000.000.ver");
        string? sourcePath;
        if (versionNumber == null)
        {
            sourcePath = fileSystemPath;
        }
        else
        {
            string sourceFileName = versionNumber.ToString() + ".ver";
            sourcePath = IOHelper.JoinFileSystemPaths(propertyPropertyPath, sourceFileName);
        }
        if (FsIo.IsFileExists(workspaceCopyPath))
        {
            await FsIo.FileCopyAsync(sourcePath, workspaceCopyPath, overwrite: true);
        }
        else
        {
            await FsIo.FileCopyAsync(sourcePath, workspaceCopyPath, overwrite: false);
        }
    }

    /// <summary>
    /// Publishes the workspace copy as the new live content. When keepOldVersion is set, the
    /// current file is first archived as "&lt;last version&gt;.ver" with its previous last-modified
    /// time restored, and its info is rewritten as unpublished. The workspace copy then overwrites
    /// the live file, its hash is computed, and the new version info is written as published.
    /// </summary>
    public static async Task PublishWorkspaceCopyAsync(string mappedFileSystemPath, EntryPath resourcePath, VersionNumber newVersionNumber, string publishedBy, string comment, string status, bool keepOldVersion)
    {
        string fileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, resourcePath);
        string propertyPath = FsIo.GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, createIfnoExists: true);
        string workspaceCopyPath = IOHelper.JoinFileSystemPaths(propertyPath, "000.000.000.ver");
        IVersionInfo lastVersionInfo = await VersioningMethods.GetPublishedVersionInfoAsync(fileSystemPath, propertyPath);

        if (keepOldVersion)
        {
            string fileName = lastVersionInfo.VersionNumber.ToString() + ".ver";
            string versionPath = IOHelper.JoinFileSystemPaths(propertyPath, fileName);
            await FsIo.FileCopyAsync(fileSystemPath, versionPath, overwrite: true);
            FsIo.SetFileLastWriteTimeUtc(versionPath, lastVersionInfo.LastModified);
            await VersioningMethods.WriteVersionInfoAsync(propertyPath, false, lastVersionInfo.VersionNumber, lastVersionInfo.CreatorDisplayName, lastVersionInfo.Comment, lastVersionInfo.VersionStatus, lastVersionInfo.CheckSum);
        }

        await FsIo.FileCopyAsync(workspaceCopyPath, fileSystemPath, overwrite: true);
        string hash = await FsIo.ComputeHashAsync(fileSystemPath);
        // An empty version number, or one lower than the last published one, is replaced by the
        // last version with its revision incremented. The version number therefore never goes
        // backwards.
        if (newVersionNumber.IsEmpty() || newVersionNumber < lastVersionInfo.VersionNumber)
        {
            newVersionNumber = lastVersionInfo.VersionNumber.IncrementRevision();
        }
        await VersioningMethods.WriteVersionInfoAsync(propertyPath, true, newVersionNumber, publishedBy, comment, status, hash);
    }

    /// <summary>
    /// Deletes the workspace copy only when it exists, and never creates the property directory.
    /// </summary>
    public static async Task DeleteWorkspaceCopyAsync(string mappedFileSystemPath, EntryPath resourcePath)
    {
        string workspaceCopy = IOHelper.JoinFileSystemPaths(FsIo.GetPropertyDirectoryPath(mappedFileSystemPath, resourcePath, false), "000.000.000.ver");
        if (FsIo.IsFileExists(workspaceCopy))
        {
            await FsIo.DeleteFileDelayedAsync(workspaceCopy);
        }
    }


    /// <summary>
    /// Streams file entries lazily. The cancellation token reaches FsIo.EnumerateFilesAsync through
    /// the EnumeratorCancellation attribute.
    /// </summary>
    public static async IAsyncEnumerable<EntryPath> EnumarateEntriesAsync(string mappedFileSystemPath, ContainerPath collectionPath, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        string collectionFileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, collectionPath);
        await foreach (string file in FsIo.EnumerateFilesAsync(collectionFileSystemPath, cancellationToken))
        {
            string relativePath = IOHelper.GetItemRelativePath(mappedFileSystemPath, file);
            // property directory and files are ignored
            if (!relativePath.StartsWith("/."))
            {
                yield return new EntryPath(relativePath);
            }
        }
    }

    public static async IAsyncEnumerable<ContainerPath> EnumerateContainersAsync(string mappedFileSystemPath, ContainerPath collectionPath, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        string collectionFileSystemPath = FsIo.GetFilePath(mappedFileSystemPath, collectionPath);
        await foreach (string file in FsIo.EnumerateDirectoriesAsync(collectionFileSystemPath, cancellationToken))
        {
            // property directory and files are ignored
            if (file.EndsWith(".obroren", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // "/" is appended before building the relative path so that the result is a container
            // path.
            string relativePath = IOHelper.GetItemRelativePath(mappedFileSystemPath, file + "/");
            yield return new ContainerPath(relativePath);
        }
    }

    /// <summary>
    /// Yields all containers and then all entries. If cancellation is requested after the
    /// containers, it throws before any entry is read.
    /// </summary>
    public static async IAsyncEnumerable<ResourcePath> EnumerateSubItemsAsync(string mappedFileSystemPath, ContainerPath collectionPath, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (ContainerPath container in EnumerateContainersAsync(mappedFileSystemPath, collectionPath, cancellationToken).WithCancellation(cancellationToken))
        {
            yield return container;
        }
        if (cancellationToken.IsCancellationRequested)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield break;
        }
        await foreach (EntryPath entryPath in EnumarateEntriesAsync(mappedFileSystemPath, collectionPath, cancellationToken))
        {
            yield return entryPath;
        }
    }
}
