/*
 * Static file-system helpers that rewrite a path string to the platform separator, delete a file
 * or folder and then poll until it is gone, and make sure a path ends with a separator. The
 * methods share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.Base;

/// <summary>
/// IO Helper class
/// </summary>
public class AppIO
{
    /// <summary>
    /// Chaning / to the \\ in windows and removing extra slashes
    /// </summary>
    public static string SanitizePath(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        path = path.Trim();
        path = path.Replace('/', Path.DirectorySeparatorChar);
        var dubs = new string([Path.DirectorySeparatorChar, Path.DirectorySeparatorChar]);

        // One Replace pass is not enough for longer runs. For example, "a///b" becomes "a//b"
        // after the first pass and "a/b" after the second, so the loop repeats until no doubled
        // separator remains.
        while (path.IndexOf(dubs, StringComparison.Ordinal) > -1)
            path = path.Replace(dubs, Path.DirectorySeparatorChar.ToString());

        // Remove final dot 
        if (path.EndsWith(".", StringComparison.Ordinal))
            path = path.TrimEnd('.');

        return path;
    }

    public static void SafeDeleteFolder(string dir)
    {
        Directory.Delete(dir, true);
        var c = 0;

        // The delete call can return before the folder has vanished. This loop checks every 10 ms
        // and stops after 21 sleeps (about 210 ms) without throwing, even if the folder still
        // exists.
        while (Directory.Exists(dir))
        {
            Thread.Sleep(10);

            if (c == 20)
                break;

            c++;
        }
    }

    public static void SafeDeleteFile(string filePath)
    {
        File.Delete(filePath);
        var c = 0;

        // This is the same bounded wait as for folders: at most about 210 ms, and a file that
        // still exists is not reported.
        while (File.Exists(filePath))
        {
            Thread.Sleep(10);

            if (c == 20)
                break;

            c++;
        }
    }

    public static Task SafeDeleteFileAsync(string filePath) => Task.Run(() => SafeDeleteFile(filePath));

    public static string CloseFileSystemPath(string path)
    {
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            path += Path.DirectorySeparatorChar;

        return path;
    }
}
