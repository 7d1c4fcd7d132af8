/*
 * Base for WebDAV resource paths: every value passes through RegulatePath, and a trailing slash
 * marks a collection. The subclass constructors fix the kind at creation, while the Value setter
 * re-normalizes without rechecking it, so IsCollectionPath is recomputed from the current string
 * on each read. Equality and hashing compare the string ignoring case in the current culture,
 * against other paths or plain strings. Create picks the subclass from the normalized string, and
 * the two JSON attributes write the path as a string.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obroren.WebDAV.Abstractions;

[Serializable]
[JsonConverter(typeof(Dotnet_ResourcePathJsonConverter))]
[Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<DavResourcePath>))]
public abstract class DavResourcePath : IDavResourcePath, IEquatable<string>
{
    /// <summary>
    /// Declared nullable, but the constructor and both setters assign a normalized non-null string.
    /// </summary>
    private string? _path;

    public DavResourcePath(string value, bool collectionPath)
    {
        _path = RegulatePath(value);
        // Checks run on the normalized value, so "a/" becomes "/a/" and passes as a collection,
        // while "/a" fails.
        if (collectionPath && !_path.EndsWith("/", StringComparison.Ordinal))
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Container paths and must end with / character");
        }
        if (!collectionPath && _path.EndsWith("/", StringComparison.Ordinal))
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Entry path and cannot end with / character");
        }
    }

    public override string ToString()
    {
        return _path ?? string.Empty;
    }

    public string Value
    {
        get => _path ?? string.Empty;
        // Normalizes but does not enforce the collection or entry kind, so assigning "/x" to a
        // collection path makes IsCollectionPath false.
        set => _path = RegulatePath(value);
    }

    string IDavResourcePath.Value
    {
        get => _path ?? string.Empty;
        set => _path = RegulatePath(value);
    }

    bool IDavResourcePath.IsCollectionPath => IsCollectionPath;

    public bool IsCollectionPath => Value.EndsWith(Constants.Notations.DirectorySeperator.ToString(), StringComparison.Ordinal);
        
    /// <summary>
    /// Only the exact string "/" is the root.
    /// </summary>
    public bool IsRoot => Value.Equals(Constants.Notations.DirectorySeperator.ToString(), StringComparison.Ordinal);

    bool IDavResourcePath.IsRoot => Value.Equals(Constants.Notations.DirectorySeperator.ToString(), StringComparison.Ordinal);

    public string ResourceName
    {
        get
        {
            if (string.IsNullOrEmpty(_path))
            {
                return string.Empty;
            }

            // Trailing slashes are dropped so "/a/b/" yields "b"; the root "/" trims to empty and
            // returns empty.
            var path = IsCollectionPath 
                ? _path!.TrimEnd("/".ToCharArray())
                : _path;

            if (path.Length == 0)
            {
                return string.Empty;
            }

            // Normalized values start with '/', so pos is found and the text after it is the last
            // segment.
            var pos = path.LastIndexOf(Constants.Notations.DirectorySeperator);
            return pos > -1 ? path[(pos + 1)..] : path;
        }
    }

    string IDavResourcePath.ResourceName => ResourceName;

    /// <summary>
    /// Normalizes in order: platform separators become '/', surrounding whitespace is trimmed,
    /// slash runs collapse, trailing dots go and a leading '/' is added. Example: " a//b/.." trims
    /// to "a//b/..", collapses to "a/b/..", loses its dots to "a/b/" and becomes "/a/b/". An empty
    /// string becomes "/"; null throws ArgumentNullException.
    /// </summary>
    public static string RegulatePath(string path)
    {
        if (path == null) throw new ArgumentNullException(nameof(path));
        path = path.Replace(Path.DirectorySeparatorChar, Constants.Notations.DirectorySeperator); // always use DAV slash (/)
        path = path.Trim();
        // Loops because one Replace pass leaves doubles: "///" becomes "//" after the first pass
        // and "/" after the second.
        while (path.IndexOf("//", StringComparison.Ordinal) > -1) // just one slash
        {
            path = path.Replace("//", Constants.Notations.DirectorySeperator.ToString());
        }

        // Stripping trailing dots turns "/a/.." into "/a/" and "/file." into "/file", which can
        // change which path kind a value forms.
        while (path.EndsWith(".", StringComparison.Ordinal))
        {
            path = path.TrimEnd('.');
        }

        if (!path.StartsWith(Constants.Notations.DirectorySeperator.ToString(), StringComparison.Ordinal))
        {
            path = Constants.Notations.DirectorySeperator + path;
        }

        return path;
    }

    bool IEquatable<string>.Equals(string? other)
    {
        if (other == null)
        {
            return false;
        }
        // Culture-aware ignore-case comparison, so "/Docs/" equals "/docs/"; the raw string is not
        // normalized, so "docs/" does not equal "/docs/".
        return string.Compare(Value, other.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (obj is IDavResourcePath pathObj)
        {
            return string.Compare(Value, pathObj.Value, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        return obj is string s && string.Compare(Value, s, StringComparison.CurrentCultureIgnoreCase) == 0;
    }

    /// <summary>
    /// Uses the same comparer as Equals, so paths differing only in case hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Value);
    }

    /// <summary>
    /// RegulatePath runs here and again in the chosen constructor; deciding on the normalized
    /// string means "/a/.." yields a collection path, since its dots trim away to "/a/".
    /// </summary>
    public static DavResourcePath Create(string path)
    {
        // The type is picked on the normalized string.
        if (!RegulatePath(path).EndsWith("/", StringComparison.Ordinal))
        {
            return new DavEntryPath(path);
        }
        return new DavCollectionPath(path);
    }
}
