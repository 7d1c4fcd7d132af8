/*
 * String helpers for slash-separated resource paths, where a trailing slash marks a collection;
 * they derive parents, last names, extensions and MIME types.
 */
namespace Obroren.SearchService.Abstractions;

public static class ResourcePathHelper
{
    public static bool IsCollectionPath(string path)
        => path.EndsWith(Constants.DirectorySeperator.ToString(), StringComparison.Ordinal);

    /// <summary>
    /// Trims trailing slashes, cuts at the last slash, then re-appends one, e.g. "/a/b/" -&gt;
    /// "/a/b" -&gt; "/a" -&gt; "/a/"; a path made only of slashes yields null.
    /// </summary>
    public static string GetParentPath(string path)
    {
        var parentPath = path;
        if (IsCollectionPath(path)) parentPath = parentPath.TrimEnd("/".ToCharArray());

        if (parentPath.Length == 0) return null;

        var firstSlashPosition = parentPath.LastIndexOf('/');
        if (firstSlashPosition > -1) parentPath = parentPath.Substring(0, firstSlashPosition);
        if (!parentPath.EndsWith("/", StringComparison.Ordinal)) parentPath += "/";

        return parentPath;
    }

    /// <summary>
    /// Returns the last segment without its trailing slash, e.g. "/a/b/" gives "b"; null, empty or
    /// all-slash input gives an empty string.
    /// </summary>
    public static string GetResourceName(string path)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;

        var nodePath = IsCollectionPath(path) ? path.TrimEnd("/".ToCharArray()) : path;

        if (nodePath.Length == 0) return string.Empty;

        var firstSlashPosition = nodePath.LastIndexOf('/');
        return firstSlashPosition > -1 ? nodePath.Substring(firstSlashPosition + 1) : nodePath;
    }

    /// <summary>
    /// Takes text from the last dot of the final segment, dot included, e.g. "/d/x.tar.gz" gives
    /// ".gz"; dots in parent folders are ignored.
    /// </summary>
    public static string GetExtension(string path)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;

        var fileNameStartPosition = path.LastIndexOf('/');
        var nodeName = fileNameStartPosition > -1 ? path.Substring(fileNameStartPosition + 1) : path;
        var extensionPosition = nodeName.LastIndexOf('.');
        if (extensionPosition > -1) return nodeName.Substring(extensionPosition);

        return string.Empty;
    }

    /// <summary>
    /// The lookup uses the lowercased extension, so matches depend on lowercase keys or a
    /// case-insensitive comparer; blank or unknown extensions fall back to the generic binary type.
    /// </summary>
    public static string GetMimeType(SortedList<string, string> mimeTypes, string extension)
    {
        if (string.IsNullOrWhiteSpace(extension)) return "APPLICATION/OCTET-STREAM";

        extension = extension.ToLowerInvariant();

        if (!mimeTypes.ContainsKey(extension)) return "APPLICATION/OCTET-STREAM";

        return mimeTypes[extension];
    }
}
