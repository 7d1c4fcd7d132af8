/*
 * Path algebra over the two path kinds: name and extension extraction, parent and root lookup,
 * containment tests and building child paths. Containment is an ordinal ignore-case prefix test on
 * the normalized strings, while equality goes through DavResourcePath.Equals with culture-aware
 * ignore-case comparison. Built paths go through the constructors, so normalization and the
 * trailing-slash checks apply to each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obroren.WebDAV.Abstractions;

namespace Obroren.WebDAV.Base;

public static class DavResourcePathExtensions
{
    public static string GetExtension(this DavEntryPath path)
    {
        return ResourcePathHelper.GetExtension(path.Value);
    }

    public static string GetFileName(this DavEntryPath path)
    {
        return ResourcePathHelper.GetFileName(path.Value);
    }

    /// <summary>
    ///     Checks if a path is equal to or represents a sub resource of a collection.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="containerPath"></param>
    /// <returns></returns>
    public static bool IsEqualOrSubResourceOf(this DavCollectionPath path, DavCollectionPath containerPath)
    {
        // Wraps the container in an array so IsRootPath can do the equality check; a path equal to
        // the container counts as a match.
        var rootPaths = new []{containerPath};
        if (path.IsRootPath(rootPaths))
        {
            return true;
        }

        return IsSubResourceOf(path, rootPaths);
    }

    public static bool IsEqualOrSubResourceOf(this DavEntryPath path, DavCollectionPath folderPath)
    {
        if (path.Equals(folderPath))
        {
            return true;
        }
        return path.IsSubResourceOf(folderPath);
    }
    
    /// <summary>
    /// An entry built by its constructor can never equal a folder, since one cannot end with '/'
    /// and the other must, so for entries only the prefix test decides.
    /// </summary>
    public static bool IsEqualOrSubResourceOf(this DavResourcePath path, DavCollectionPath folderPath)
    {
        if (path.Equals(folderPath))
        {
            return true;
        }
        return path.IsSubResourceOf(folderPath);
    }

    /// <summary>
    /// Unlike the single-folder overload, this has no equality step, which changes nothing for
    /// entries for the reason above.
    /// </summary>
    public static bool IsEqualOrSubResourceOf(this DavEntryPath path, DavCollectionPath[] folderPaths)
    {
        return IsSubResourceOf(path, folderPaths);
    }

    /// <summary>
    /// Builds a typed copy so the overload for the matching kind runs; the copy's constructor
    /// renormalizes and rechecks the slash.
    /// </summary>
    public static string ResourceName(this DavResourcePath path)
    {
        return path.IsCollectionPath 
            ? ResourceName(new DavCollectionPath(path.Value))    
            : ResourceName(new DavEntryPath(path.Value));
    }   
    
    public static string ResourceName(this DavEntryPath path)
    {
        var resourcePath = path.Value;
        // Normalized values start with '/', so lastFolderSep is at least 0; "/docs/a.txt" gives
        // "a.txt".
        var lastFolderSep = resourcePath.LastIndexOf('/');
        var resourceName = resourcePath.Substring(lastFolderSep + 1);
        return resourceName;
    }    
    
    public static string ResourceName(this DavCollectionPath path)
    {
        // A one-character collection value can only be "/", the root, which has no name.
        if (path.Value.Length == 1) // '/'
        {
            return string.Empty;
        }
        // "/docs/sub/" trims to "/docs/sub" and yields "sub".
        var trimRight = path.Value.TrimEnd('/');
        var lastFolderSep = trimRight.LastIndexOf('/');
        var resourceName = trimRight.Substring(lastFolderSep + 1);
        return resourceName;
    }

    /// <summary>
    /// Linear scan using DavResourcePath.Equals, so a match ignores case under the current culture.
    /// </summary>
    public static bool IsRootPath(this DavCollectionPath path, DavCollectionPath[] rootPaths)
    {
        foreach (var rootPath in rootPaths)
        {
            if (path.Equals(rootPath))
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsRootPath(this DavCollectionPath path)
    {
        // trim '/' from beginning and end of the path value.
        // if result has zero length, then it's a root-path
        return path.Value.Trim('/').Length == 0;
    }

    /// <summary>
    ///     A repo-root is a collection path with exactly one non-empty segment directly below the root.
    /// </summary>
    /// <param name="path"></param> 
    /// <returns></returns> 
    public static bool IsRepoRoot(this DavCollectionPath path)
    {
        // Backslashes are trimmed too; "/repo/" gives "repo" (true), "/repo/sub/" keeps an inner
        // slash (false) and "/" gives empty (false).
        char[] trimChars = { '/', '\\' };
        var value = path.Value.Trim(trimChars); 
        return value.Length > 0 && value.IndexOfAny(trimChars) == -1;
    }

    /// <summary>
    /// For DavResourcePath values this is false, since normalization always leaves at least "/".
    /// </summary>
    public static bool IsEmpty(this IDavResourcePath path)
    {
        return path.Value.Length == 0;
    }
    
    public static bool IsInSameRepo(this DavResourcePath path, DavResourcePath other)
    {
        // True when other lies strictly below this path's first segment: for "/r/a.txt" the root
        // is "/r/", so "/r/b/" matches but "/r/" itself does not, and a path directly under "/"
        // has root "/".
        return other.IsSubResourceOf(path.GetRoot());
    }

    public static DavCollectionPath AppendCollectionName(this DavCollectionPath baseCollectionPath, string collectionName)
    {
        // Value already ends with '/', so the name is appended directly; slashes inside the name
        // are normalized by the constructor, not rejected.
        return new DavCollectionPath(baseCollectionPath.Value + collectionName + "/");
    }

    public static DavEntryPath AppendEntryName(this DavCollectionPath baseCollectionPath, string entryName)
    {
        // An entry name ending in '/' makes the constructor throw ArgumentOutOfRangeException.
        return new DavEntryPath(baseCollectionPath.Value + entryName);
    } 
    
    public static DavCollectionPath GetRoot(this DavResourcePath path)
    {
        return GetRoot((IDavResourcePath)path);
    }

    public static DavCollectionPath GetRoot(this IDavResourcePath path)
    {
        // Empty and "/" both map to the root collection.
        if (string.IsNullOrEmpty(path.Value))
        {
            return new DavCollectionPath("/");
        }

        if (path.Value == "/")
        {
            return new DavCollectionPath("/");
        }

        // Searching from index 1 skips the leading slash: "/r/x/y" gives pos 2 and root "/r/";
        // "/file" has no second slash and maps to "/".
        var pos = path.Value.IndexOf('/', 1);
        if (pos > -1)
        {
            return new DavCollectionPath(path.Value.Substring(0, pos + 1));
        }
        return new DavCollectionPath("/");
    }

    public static bool IsChildOf(this DavResourcePath path, DavCollectionPath containerPath)
    {
        // Direct child only: "/a/b/c.txt" has parent "/a/b/", so it is a child of "/a/b/" but not
        // of "/a/".
        var parentPath = path.ParentPath();
        // ParentPath returns null only for the root, whose trimmed value is empty.
        if (parentPath == null)
        {
            return false;
        }
        return parentPath.Equals(containerPath);
    }

    public static bool IsSubResourceOf(this IDavResourcePath path, IEnumerable<DavCollectionPath> rootPaths)
    {
        return rootPaths.Any(rPath => path.IsSubResourceOf(rPath));
    }

    public static bool IsSubResourceOf(this IDavResourcePath path, DavCollectionPath folderPath)
    {
        // Ordinal ignore-case prefix test with a strict length check, so the folder itself is
        // excluded; because folder values end with '/', "/docsx" is not under "/docs/".
        if (path.Value.StartsWith(folderPath.Value, StringComparison.OrdinalIgnoreCase) && path.Value.Length > folderPath.Value.Length)
        {
            return true;
        }
        return false;
    }

    public static DavCollectionPath SelfOrParent(this DavResourcePath path)
    {
        // A collection is copied into a new collection path; an entry maps to its parent, with
        // root as the fallback.
        if (path.IsCollectionPath)
        {
            return new DavCollectionPath(path.Value);
        }

        return path.ParentPath() ?? new DavCollectionPath("/");
    }

    /// <summary>
    ///     Get parent path for the given path
    /// </summary>
    /// <returns>null if no parent exists</returns>
    public static DavCollectionPath? ParentPath(this DavResourcePath path)
    {
        // "/a/b/" trims to "/a/b", cuts at the last slash to "/a" and gains a slash as "/a/";
        // "/a.txt" cuts to "" and becomes "/"; the root trims to empty and returns null.
        var strPath = path.Value;
        // specially handle collection, remove the / in path
        if (path.IsCollectionPath)
        {
            strPath = strPath.TrimEnd("/".ToCharArray());
        }

        if (strPath.Length == 0)
        {
            return null;
        }

        var pos = strPath.LastIndexOf('/');
        if (pos > -1)
        {
            strPath = strPath.Substring(0, pos);
        }
        if (!strPath.EndsWith("/", StringComparison.Ordinal))
        {
            strPath += "/";
        }
        return new DavCollectionPath(strPath);
    }
}
