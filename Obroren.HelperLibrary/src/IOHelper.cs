namespace Obroren.HelperLibrary;

/// <summary>
/// Maps resource paths ("/a/b.txt") onto file system paths below a storage root and back.
/// </summary>
public static class IOHelper
{
    private static readonly char Sep = Path.DirectorySeparatorChar;

    /// <summary>
    /// Turns the '/' separators of a resource path into the separator of this system.
    /// </summary>
    public static string ConvertToFileSystemPath(string path) => path.Replace('/', Sep);

    /// <summary>
    /// Joins a root with a relative or resource path; a leading separator on the second part does not
    /// make it absolute, and a trailing one is kept.
    /// </summary>
    public static string JoinFileSystemPaths(string rootPath, string relativePath) =>
        rootPath.TrimEnd('/', Sep) + Sep + ConvertToFileSystemPath(relativePath ?? string.Empty).TrimStart(Sep);

    /// <summary>
    /// The path of a file system item below the root, as a resource path with '/' separators and a
    /// leading '/'.
    /// </summary>
    public static string GetItemRelativePath(string rootPath, string itemPath)
    {
        var root = rootPath.TrimEnd('/', Sep);
        var relative = itemPath.StartsWith(root, StringComparison.Ordinal) ? itemPath.Substring(root.Length) : itemPath;
        relative = relative.Replace(Sep, '/');
        return relative.StartsWith('/') ? relative : "/" + relative;
    }
}
