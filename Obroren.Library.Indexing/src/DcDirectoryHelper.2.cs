/*
 * Wraps one directory used for the index. The constructor normalizes the given path through AppIO
 * and creates the directory if it is missing, so callers can count on it existing. Relative paths
 * are joined onto the stored path, and item paths are tested against it as a prefix.
 */
using Obroren.HelperLibrary;
using Obroren.Base;

namespace Obroren.Library.Indexing
{
    public class DcDirectoryHelper
    {
        private readonly string _fullDirectoryPath = string.Empty;
        public DcDirectoryHelper(string fullDirectoryPath)
        {
            _fullDirectoryPath = AppIO.CloseFileSystemPath(fullDirectoryPath);
            if (!Directory.Exists(_fullDirectoryPath))
            {
                Directory.CreateDirectory(_fullDirectoryPath);
            }
        }

        public string DirectoryPath => _fullDirectoryPath;

        public string GetAppendedFileSystemPath(string relativeDirectory)
        {
            // All leading separators are stripped after sanitizing, then the parts are plainly
            // concatenated. No separator is inserted here, so the join depends on how the stored
            // path ends.
            relativeDirectory = AppIO.SanitizePath(relativeDirectory);
            if (relativeDirectory.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
            )
            {
                relativeDirectory = relativeDirectory.TrimStart(Path.DirectorySeparatorChar);
            }
            return _fullDirectoryPath + relativeDirectory;
        }

        public bool IsIntheDirectory(string fileSystemItemPath)
        {
            // Ordinal case-insensitive prefix test, so a stored "C:\Data" matches "c:\data\x.txt".
            return fileSystemItemPath.StartsWith(_fullDirectoryPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
