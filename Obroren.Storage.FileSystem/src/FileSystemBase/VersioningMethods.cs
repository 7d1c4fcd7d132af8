/*
 * Builds the version history of a stored file from a property directory beside it. Each old
 * version is a ".ver" file whose name parses as a version number, and its metadata sits in a JSON
 * ".vnf" file of the same name. The current copy's metadata sits in "published.vnf".
 * GetAllVersionsAsync reads the old versions, appends the published one and links each entry to
 * the one after it. If "published.vnf" is missing, GetPublishedVersionInfoAsync derives a number,
 * hashes the file and writes one.
 */
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Types;
using Newtonsoft.Json;

namespace Obroren.Storage.FileSystemBase;

/// <summary>
/// JSON shape of a ".vnf" file. Every property defaults to an empty string, so missing JSON fields
/// read as empty, not null.
/// </summary>
internal class VersionInfoFile
{
    public string VersionLabel { get; set; } = string.Empty;
    public string CreatorDisplayName { get; set; } = string.Empty;
    public string VersionStatus { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public string CheckSum { get; set; } = string.Empty;
}

public static class VersioningMethods
{
    public static async Task<SortedList<VersionNumber, IVersionInfo>> GetAllVersionsAsync(
        string fileSystemPath,
        string propertyPath)
    {
        // Get the old versions first
        SortedList<VersionNumber, IVersionInfo> versions = await GetOldVersionsAsync(propertyPath);

        // Then get the published version info and append it to end of the list
        IVersionInfo publishedVersion = await GetPublishedVersionInfoAsync(fileSystemPath, propertyPath);
        // The published number must differ from every old one, because SortedList.Add throws on a
        // duplicate key.
        versions.Add(publishedVersion.VersionNumber, publishedVersion);

        // After this, update the Successor field in each item in the list, to be the item after it
        return UpdateSuccessorList(versions);
    }

    public static async Task<IVersionInfo> GetPublishedVersionInfoAsync(
        string fileSystemPath,
        string propertyPath)
    {
        // Get the global and property information of version
        (DateTime publishDate, DateTime lastModified, long length, bool isReadOnly,
                bool isHidden) =
            FsIo.GetFileInfo(fileSystemPath);
        (VersionNumber? publishedVersionNumber, string publishedBy, string comment,
                string status, string checkSum) =
            await ReadVersionInfoAsync(propertyPath, "published");

        // Also null when "published.vnf" holds the JSON literal null. In that case, publishedBy,
        // comment and status stay empty.
        if (publishedVersionNumber == null)
        {
            // Versions was missing, so it could be an old version...
            SortedList<VersionNumber, IVersionInfo> oldVersions = await GetOldVersionsAsync(propertyPath);
            if (oldVersions.Count > 0)
            {
                // SortedList keeps keys in ascending order, so the last entry is the highest old
                // version. With old versions 1.0 and 1.1, the published number is derived from
                // 1.1.
                KeyValuePair<VersionNumber, IVersionInfo> lastOld = oldVersions.ElementAt(oldVersions.Count - 1);
                publishedVersionNumber = lastOld.Key.IncrementRevision();
            }
            else
            {
                publishedVersionNumber = VersionNumber.First;
            }

            // The hash is taken from the current file contents. It is written together with the
            // derived number, so later calls find "published.vnf" and skip this branch.
            checkSum = await FsIo.ComputeHashAsync(fileSystemPath);
            await WriteVersionInfoAsync(
                propertyPath,
                true,
                publishedVersionNumber ?? VersionNumber.First,
                string.Empty,
                string.Empty,
                string.Empty,
                checkSum!);
        }

        // Date and length come from the published file itself, while the remaining fields come
        // from its ".vnf" metadata.
        VersionInfo? version = VersionInfo.Create(
            publishedVersionNumber ?? VersionNumber.First,
            publishDate,
            length,
            publishedBy,
            status,
            null,
            false,
            false,
            comment,
            checkSum);
        return version;
    }

    public static async Task WriteVersionInfoAsync(
        string propertyPath,
        bool publishedVersion,
        VersionNumber versionNumber,
        string publishedBy,
        string comment,
        string status,
        string checkSum)
    {
        // Creates the property directory on first write, so callers need not prepare it.
        if (!FsIo.IsDirectoryExists(propertyPath))
        {
            FsIo.CreateDirectory(propertyPath);
        }

        // A published record always goes to "published.vnf". A numbered one goes to
        // "<version>.vnf", which ReadVersionInfoAsync finds again by the same name.
        string filename = (publishedVersion ? "published" : versionNumber.ToString()) + ".vnf";
        string filePath = IOHelper.JoinFileSystemPaths(propertyPath, filename);

        // Null strings are stored as empty, which keeps the JSON fields non-null for
        // ReadVersionInfoAsync.
        string publishedData = JsonConvert.SerializeObject(
            new VersionInfoFile
            {
                VersionLabel = versionNumber.ToString(),
                CreatorDisplayName = publishedBy ?? string.Empty,
                VersionStatus = status ?? string.Empty,
                Comment = comment ?? string.Empty,
                CheckSum = checkSum ?? string.Empty
            });

        await FsIo.WriteAllTextAsync(filePath, publishedData);
    }

    private static async Task<SortedList<VersionNumber, IVersionInfo>> GetOldVersionsAsync(string propertyPath)
    {
        SortedList<VersionNumber, IVersionInfo> versions = new SortedList<VersionNumber, IVersionInfo>();
        // A missing directory yields an empty list, so GetPublishedVersionInfoAsync falls back to
        // VersionNumber.First.
        if (FsIo.IsDirectoryExists(propertyPath))
        {
            // File names that parse to VersionNumber.Empty are dropped. Two names that parse to
            // the same number would make the Add below throw.
            List<VersionNumber> versionList = FsIo.GetFileList(propertyPath, "*.ver")
                .Select(versionFile => FsIo.GetFileNameWithoutExtension(versionFile))
                .Select(versionFileName => VersionNumber.Parse(versionFileName))
                .Where(versionNumber => versionNumber != VersionNumber.Empty)
                .ToList();

            foreach (VersionNumber version in versionList)
            {
                // Reads the metadata for one version at a time, in file-list order. The SortedList
                // still orders the keys.
                versions.Add(version, await GetOldVersionInfoAsync(propertyPath, version));
            }
        }

        return versions;
    }

    private static SortedList<VersionNumber, IVersionInfo> UpdateSuccessorList(
        SortedList<VersionNumber, IVersionInfo> versions)
    {
        SortedList<VersionNumber, IVersionInfo> resultList = new SortedList<VersionNumber, IVersionInfo>();
        // Each entry gets the next entry's number as its successor, and the last keeps none. For
        // example, 1.0, 1.1 and 2.0 give 1.0→1.1 and 1.1→2.0, with 2.0 unchanged. An empty input
        // gives an empty result.
        for (int index = 0; index < versions.Count; index++)
        {
            if (index < versions.Count - 1)
            {
                resultList.Add(
                    versions.Keys[index],
                    versions.Values[index].UpdateSuccesor(versions.Values[index + 1].VersionNumber));
            }
            else
            {
                resultList.Add(versions.Keys[index], versions.Values[index]);
            }
        }

        return resultList;
    }

    /// <summary>
    /// The label stored in the ".vnf" file is ignored, because the ".ver" file name decides the
    /// number. If the ".vnf" file is missing, the text fields are empty.
    /// </summary>
    private static async Task<IVersionInfo> GetOldVersionInfoAsync(string propertyPath, VersionNumber versionNumber)
    {
        (VersionNumber? _, string publishedBy, string comment, string status,
                string checkSum) =
            await ReadVersionInfoAsync(propertyPath, versionNumber.ToString());

        // Item1 and Item3 are the date and length, matching the tuple order used in
        // GetPublishedVersionInfoAsync.
        var versionFileInfo = FsIo.GetFileInfo(
            IOHelper.JoinFileSystemPaths(propertyPath, versionNumber.ToString() + ".ver"));

        return VersionInfo.Create(
            versionNumber,
            versionFileInfo.Item1,
            versionFileInfo.Item3,
            publishedBy,
            status,
            null,
            false,
            false,
            comment,
            checkSum);
    }

    /// <summary>
    /// Returns the fields as number, creator, comment, status and checksum. This order differs from
    /// the property order in VersionInfoFile.
    /// </summary>
    private static async Task<(VersionNumber?, string, string, string, string)> ReadVersionInfoAsync(
        string propertyPath, string vInfoName)
    {
        string dataFilePath = IOHelper.JoinFileSystemPaths(propertyPath, vInfoName + ".vnf");
        if (FsIo.IsFileExists(dataFilePath))
        {
            string data = await FsIo.ReadAllTextAsync(dataFilePath);

            // Malformed JSON makes JsonConvert throw, so only a missing file or a JSON null
            // reaches the empty fallback.
            VersionInfoFile? deserializedData = JsonConvert.DeserializeObject<VersionInfoFile>(data);

            if (deserializedData is not null)
            {
                return (VersionNumber.Parse(deserializedData.VersionLabel), deserializedData.CreatorDisplayName,
                    deserializedData.Comment, deserializedData.VersionStatus, deserializedData.CheckSum);
            }
        }

        return (null, string.Empty, string.Empty, string.Empty, string.Empty);
    }
}
