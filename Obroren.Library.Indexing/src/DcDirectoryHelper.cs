/*
 * Anchors file-system paths to one base directory, creating that directory on construction if it
 * does not exist. GetAppendedFileSystemPath joins a relative path onto the base, and
 * GetItemRelativePath goes the other way, stripping the base prefix once IsIntheDirectory confirms
 * it.
 */
using Obroren.Base;
using Obroren.Common;
using System;
using System.IO;
using System.Net;

namespace Obroren.Library.Indexing
{
    public class DcDirectoryHelper
    {
        string _fullDirectoryPath = string.Empty;
        public DcDirectoryHelper(string fullDirectoryPath)
        {
            _fullDirectoryPath = AppIO.CloseFileSystemPath(fullDirectoryPath);

            if (!Directory.Exists(_fullDirectoryPath))
            {
                Directory.CreateDirectory(_fullDirectoryPath);
            }
        }

        public string GetAppendedFileSystemPath(string relativeDirectory)
        {
            relativeDirectory = AppIO.SanitizePath(relativeDirectory);

            // All leading separators are trimmed and the two parts are joined by plain
            // concatenation, so no separator is inserted between base and relative part.
            if (relativeDirectory.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                relativeDirectory = relativeDirectory.TrimStart(Path.DirectorySeparatorChar);
            }
            return _fullDirectoryPath + relativeDirectory;
        }

        public string GetItemRelativePath(string fileSystemItemPath)
        {
            // Scope is a case-insensitive prefix match on the stored path. A path outside it
            // throws a NotFound ObrorenException.
            if (!IsIntheDirectory(fileSystemItemPath))
                throw  new ObrorenException(HttpStatusCode.NotFound, AppErrorCode.NotFound, "Target resource not in the scope.");

            return ResourcePath.RegulatePath(fileSystemItemPath.Substring(_fullDirectoryPath.Length));
        }

        /// <summary>
        /// Case-insensitive ordinal prefix test on the raw strings; the argument is not normalized
        /// first.
        /// </summary>
        public bool IsIntheDirectory(string fileSystemItemPath)
        {
            return fileSystemItemPath.StartsWith(_fullDirectoryPath, StringComparison.OrdinalIgnoreCase);
        }

        public string DirectoryPath => _fullDirectoryPath;
    }
}
