using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Types;
using Resources = Obroren.Base.Properties.Resources;

namespace Obroren.Storage.FileSystemBase
{
    /// <summary>
    /// A wrapper class around native file system access. It abstracts all information and contains generic, testably access methods.
    /// </summary>
    public static class FsIo
    {
        static async public Task<string> ComputeHashAsync(string fileSystemPath)
        {
            FileInfo file = new FileInfo(fileSystemPath);
            // An empty file maps to an empty string, not to the SHA-512 of no bytes. Length throws
            // FileNotFoundException for a missing file before any wait.
            if (file.Length == 0)
                return string.Empty;

            // wait until file released by other processes
            await TolerateFileReadAsync(file);

            using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                return (await stream.GetSHA512()).ToUpperInvariant();
        }

        static async public Task<string> GetSHA512(this Stream stream)
        {
            StringBuilder sb;

            using (var sha = SHA512.Create())
            {
                var buffer = new byte[65536];
                int read;
                while ((read = await stream!.ReadAsync(buffer, 0, buffer.Length)) != 0) // String produced will be digested once read is 0
                    sha.TransformBlock(buffer, 0, read, buffer, 0);

                // Handle empty files
                sha.TransformFinalBlock(buffer, 0, read);

                // Build the hash string
                sb = new StringBuilder(sha.HashSize / 4); // each char in hex = 4 bit
                // SHA-512 gives 512 bits, 64 bytes, so the string is 128 lowercase hex characters.
                byte[]? hash = sha.Hash;
                if (hash != null)
                    foreach (var t in hash)
                        sb.AppendFormat("{0:x2}", t); // hex formatting
            }
            return sb?.ToString() ?? string.Empty;
        }

        static async public Task CopyDirectoryAsync(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
                DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // overWrite is false, so a file already present in the destination stops the copy
                // with an exception; files copied before it stay.
                await FileCopyAsync(file.FullName, temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Passing copySubDirs on copies the whole tree.
                    await CopyDirectoryAsync(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        static async public Task FileCopyAsync(string sourceFileName, string destFileName, bool overwrite)
        {
            var validFilePath = GetValidatedFileSystemPath(destFileName);
            // A trailing separator means the destination resolved to an existing directory.
            // Copying a file onto a folder is refused with PreconditionFailed.
            if (validFilePath != null && validFilePath.EndsWith(Path.DirectorySeparatorChar))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.DestinationFileTypeConflict,
                    Resources.DestinationFileTypeConfilict);
            }

            // Delete Destination File Path
            if (validFilePath != null)
            {
                // validFilePath is the entry as found on disk, which on Unix may differ in case
                // from destFileName. That entry is deleted and the copy is then written under
                // destFileName as given.
                if (overwrite)
                {
                    await DeleteFileDelayedAsync(validFilePath);
                }
                else
                {
                    // Without overWrite any existing destination, including a case-insensitive
                    // match on Unix, is an error.
                    throw new ObrorenException(HttpStatusCode.ExpectationFailed, Resources.DocumentAlreadyExists);
                }
            }

            // wait until file released by other processes
            FileInfo sourceFileInfo = new FileInfo(sourceFileName);
            await TolerateFileReadAsync(sourceFileInfo);

            // The source stays open with FileShare.Read for the whole copy, so other readers may
            // proceed while writers are blocked.
            using (FileStream SourceStream = sourceFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Wait for target to become available
                FileInfo destinationFileInfo = new FileInfo(destFileName);
                // For a missing destination this wait creates the file empty, so the OpenOrCreate
                // below opens that file.
                await TolerateFileWriteAsync(destinationFileInfo);

                using (FileStream DestinationStream = destinationFileInfo.Open(FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    await SourceStream.CopyToAsync(DestinationStream);
                }
            }
        }

        public static async Task DeleteFileDelayedAsync(string filePath)
        {
            try
            {
                var file = new FileInfo(filePath);
                if (!file.Exists)
                    return;

                await TolerateFileDeleteAsync(file);

                File.Delete(filePath);
                //	wait until file really deleted from file system
                var sleepCounter = 0;
                // Polls at most 21 times, about 200 ms, then returns even if the file is still
                // listed.
                while (File.Exists(filePath))
                {
                    await Task.Delay(10);
                    if (sleepCounter == 20)
                        break;
                    sleepCounter++;
                }
            }
            catch (Exception e)
            {
                // Every failure, including the lock timeout, surfaces as a plain Exception
                // carrying the path, with the original as inner exception.
                throw new Exception("Error occurred while deleting a file. Path : " + filePath + "\nError : " + e.Message, e);
            }
        }
        static async Task TolerateFileDeleteAsync(FileInfo file)
        {
            // Wait for target file to be over-writable (i.e. can be deleted)
            var tryCount = 50;
            // Same 50 x 200 ms budget as the read and write waits, about 10 seconds.
            while (IsFileLockedForDelete(file) && tryCount > 0)
            {
                await Task.Delay(200);
                tryCount--;
            }
            if (tryCount == 0)
                throw new Exception("File is locked file system, cannot be deleted.  Path : " + file.FullName);
        }

        static bool IsFileLockedForDelete(FileInfo file)
        {
            try
            {
                // Opening for write with FileShare.None fails while any other handle is open. A
                // missing file also fails and counts as locked.
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            //file is not locked
            return false;
        }

        /// <summary>
        /// Gets an array containing the characters that are not allowed in file names.
        /// </summary>
        static public char[] GetInvalidFileNameChars()
        {
            return Path.GetInvalidFileNameChars();
        }

        /// <summary>
        /// Returns a random folder name or file name.
        /// </summary>
        /// <returns></returns>
        static public string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }

        /// <summary>
        /// Gets a value indicating whether the specified path string contains a root.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if path contains a root; otherwise, false.</returns>
        static public bool IsPathRooted(string path)
        {
            return Path.IsPathRooted(path);
        }

        /// <summary>
        /// Returns the directory information for the specified path string.
        /// </summary>
        static public string GetDirectoryName(string path)
        {
            // Path.GetDirectoryName returns null for a root or a null path; callers get an empty
            // string instead.
            return Path.GetDirectoryName(path) ?? string.Empty;
        }

        /// <summary>
        /// Returns the file name and extension of the specified path string.
        /// </summary>
        static public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// Returns the file name of the specified path string without the extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static string GetFilePath(string mappedFileSystemPath, IResourcePath resourcePath)
        {
            return IOHelper.JoinFileSystemPaths(mappedFileSystemPath, IOHelper.ConvertToFileSystemPath(resourcePath.Value));
        }

        public static void CheckResourceName(string resourceName)
        {
            if (!Obroren.Base.RuleHelper.IsValidFileName(resourceName, out var messageFormat))
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.FileNameContainsInvalidCharacter,
                    messageFormat);
        }

        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public static void CheckPathsAreSame(string path1, string path2)
        {
            // The comparison is culture-aware and case-insensitive on every platform, so paths
            // differing only in case count as the same.
            if (path1.Equals(path2, StringComparison.CurrentCultureIgnoreCase))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.SameSourceAndDestination, Resources.SourceAndDestinationAreSame);
        }

        /// <summary>
        /// Asynchronously reads all the text of file from native file system. Reads all the file using UTF8 format. For simplicity, not using Encoding argument.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static async Task<string> ReadAllTextAsync(string path)
        {
            var encoding = Encoding.UTF8;
            var content = await ReadFileContentToBufferAsync(path, null, null);
            // An empty file gives an empty string. Encoding.GetString keeps a leading byte order
            // mark as U+FEFF.
            return encoding.GetString(content);
        }

        /// <summary>
        /// Asynchronously reads all the lines of file from native file system. Reads all the file using UTF8 format. For simplicity, not using Encoding argument.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static async Task<string[]> ReadAllLinesAsync(string path)
        {
            var encoding = Encoding.UTF8;
            var content = await ReadFileContentToBufferAsync(path, null, null);
            // Splits on '\n' only. CRLF lines keep a trailing '\r', and "a\nb\n" yields "a", "b"
            // and "".
            return encoding.GetString(content).Split('\n');
        }

        /// <summary>
        /// Asynchronously writes all the text of the file to native file system. Writes all the file using UTF8 format. For simplicity, not using Encoding argument.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static async Task WriteAllTextAsync(string path, string content)
        {
            await WriteFileContentFromBufferAsync(path, Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// Asynchronously writes an empty file to native file system.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static async Task WriteEmptyFileAync(string path)
        {
            await WriteFileContentFromBufferAsync(path, new byte[] { });
        }

        /// <summary>
        /// Asynchronously writes all the lines of the file to native file system. Writes all the file using UTF8 format. For simplicity, not using Encoding argument.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static async Task AppendAllLinesAsync(string path, string[] lines)
        {
            // Replaces the file content with the lines joined by '\n', with no trailing newline.
            // Nothing is kept of the old content.
            await WriteFileContentFromBufferAsync(path, Encoding.UTF8.GetBytes(string.Join('\n', lines)));
        }

        /// <summary>
        /// Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            // Any existing entry, file or folder, and on Unix any case-only variant, raises
            // DirectoryAlreadyExists.
            if (GetValidatedFileSystemPath(path) != null)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.DirectoryAlreadyExists,
                    Resources.DirectoryAlreadyExists);

            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the specified directory and, if indicated, any subdirectories and files in the directory.
        /// </summary>

        public static Task DeleteDirectoryAsync(string path, bool recursive)
        {
            try
            {
                // A missing folder is treated as already deleted.
                if (!Directory.Exists(path))
                    return Task.CompletedTask;

                Directory.Delete(path, recursive);
            }
            catch (Exception ex)
            {
                // Errors come back as a faulted task instead of being thrown from the call, so
                // they appear only when the task is awaited. A non-recursive delete of a non-empty
                // folder fails with IOException.
                return Task.FromException(ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the file names of the specified directory and filter.
        /// </summary>
        public static List<string> GetFileList(string directoryPath, string searchPattern)
        {
            return Directory.GetFiles(directoryPath, searchPattern).ToList();
        }

        /// <summary>
        /// Returns the file names of the specified directory.
        /// </summary>
        public static List<string> GetFileList(string directoryPath)
        {
            return Directory.GetFiles(directoryPath).ToList();
        }

        /// <summary>
        /// Returns the directory names of the specified directory and filter.
        /// </summary>
        public static List<string> GetDirectoryList(string directoryPath, string searchPattern)
        {
            return Directory.GetDirectories(directoryPath, searchPattern).ToList();
        }

        /// <summary>
        /// Returns the directory names of the specified directory.
        /// </summary>
        public static List<string> GetDirectoryList(string directoryPath)
        {
            return Directory.GetDirectories(directoryPath).ToList();
        }


        /// <summary>
        /// Gets the length in bytes of file with the specified path.
        /// </summary>
        public static long GetFileLength(string path)
        {
            var fileInfo = new FileInfo(path);
            // -1 marks a missing file, distinct from a real length of 0.
            if (!fileInfo.Exists)
                return -1;
            return fileInfo.Length;
        }

        //lastWriteTime, creationDate, isHidden, isReadOnly
        public static (DateTime, DateTime, bool, bool) GetDirectoryInfo(string fileSystemPath)
        {
            try
            {
                var fs = new DirectoryInfo(fileSystemPath);
                return (fs.LastWriteTime, fs.CreationTime, (fs.Attributes & FileAttributes.Hidden) != 0, (fs.Attributes & FileAttributes.ReadOnly) != 0);
            }
            catch (DirectoryNotFoundException)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Resources.FolderNotFound);
            }
        }

        //lastWriteTime, creationDate, length, isHidden, isReadOnly
        public static (DateTime, DateTime, long, bool, bool) GetFileInfo(string fileSystemPath)
        {
            try
            {
                var fs = new FileInfo(fileSystemPath);
                // Length throws FileNotFoundException for a missing file, which is mapped to
                // NotFound.
                return (fs.LastWriteTime, fs.CreationTime, fs.Length, (fs.Attributes & FileAttributes.Hidden) != 0, (fs.Attributes & FileAttributes.ReadOnly) != 0);
            }
            catch (FileNotFoundException)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Resources.DocumentNotFound);
            }
        }


        /// <summary>
        /// Sets the UTC creation time of directory.
        /// </summary>
        /// <param name="fileSystemPath"></param>
        /// <param name="creationDate"></param>
        public static void SetDirectoryCreationTimeUtc(string fileSystemPath, DateTime creationDate)
        {
            Directory.SetCreationTimeUtc(fileSystemPath, creationDate);
        }


        /// <summary>
        /// Sets the UTC creation time of file.
        /// </summary>
        /// <param name="fileSystemPath"></param>
        /// <param name="creationDate"></param>
        public static void SetFileCreationTimeUtc(string fileSystemPath, DateTime creationDate)
        {
            File.SetCreationTimeUtc(fileSystemPath, creationDate);
        }

        /// <summary>
        /// Sets the UTC last write time of file.
        /// </summary>
        /// <param name="fileSystemPath"></param>
        /// <param name="creationDate"></param>
        public static void SetFileLastWriteTimeUtc(string fileSystemPath, DateTime creationDate)
        {
            File.SetLastWriteTimeUtc(fileSystemPath, creationDate);
        }

        public static void CheckSourcePathExists(string fileSystemPath)
        {
            // Relies on ExistResult.NotExist being the only value not above zero.
            if (IsPathExists(fileSystemPath) > 0)
                return;

            throw new ObrorenException(HttpStatusCode.NotFound, AppErrorCode.ResourceNotFoundInFileSystem,
                Resources.DocumentNotFound);
        }

        public static void CheckTargetIsExists(string sourcePath, string targetPath)
        {
            if (IsPathExists(targetPath) == ExistResult.NotExist)
                return;

            // Throws when the target exists either as a file or as a folder.
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.TargetPathAlreadyExists,
                Resources.DocumentAlreadyExists);
        }



        /// <summary>
        /// Moves a specified file to a new location, providing the option to specify a new file name.
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destFileName"></param>
        public static void FileMove(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        /// <summary>
        /// Moves a specified directory to a new location, providing the option to specify a new directory name.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        public static void MoveDirectory(string sourceDirName, string destDirName)
        {
            Directory.Move(sourceDirName, destDirName);
        }

        public static string GetPropertyDirectoryPath(string mappedFileSystemPath, IResourcePath resourcePath, bool createIfnoExists)
        {
            return GetPropertyDirectory(mappedFileSystemPath, resourcePath.Value, createIfnoExists);
        }

        public static string GetPropertyDirectory(string mappedFileSystemPath, string resourcePath, bool createIfNotExists)
        {
            var fileSystemPath = IOHelper.JoinFileSystemPaths(mappedFileSystemPath, resourcePath);
            return GetPropertyDirectoryPathUsingFileSystemPath(fileSystemPath, createIfNotExists);
        }

        public static string GetPropertyDirectoryPathUsingFileSystemPath(string fileSystemPath, bool createIfnoExists)
        {
            // For a folder the path first goes through AppIO.CloseFileSystemPath, then gets the
            // same suffix.
            var propertyDirectoryPath = IsDirectoryExists(fileSystemPath)
                ? Obroren.Base.AppIO.CloseFileSystemPath(fileSystemPath)
                : fileSystemPath;
            // The property folder is a sibling named after the document plus ".obroren";
            // /data/a.txt gives /data/a.txt.obroren.
            propertyDirectoryPath = propertyDirectoryPath + ".obroren";

            if (createIfnoExists && !IsDirectoryExists(propertyDirectoryPath))
                CreateDirectory(propertyDirectoryPath);

            return propertyDirectoryPath;
        }


        static public async Task CopyDocumentAsync(string sourceFsPath, string targetFileSystemPath)
        {
            // Worked out from the source before the copy. With overwrite true an existing target
            // file is replaced.
            var sourcePropertyPath = GetPropertyDirectoryPathUsingFileSystemPath(sourceFsPath, false);
            await FileCopyAsync(sourceFsPath, targetFileSystemPath, true);

            if (IsDirectoryExists(sourcePropertyPath))
            {
                var targetPropertyPath = GetPropertyDirectoryPathUsingFileSystemPath(targetFileSystemPath, false);
                // Property files are copied without overwrite, so existing ones under the target
                // raise an exception after the document itself has been copied.
                await CopyDirectoryAsync(sourcePropertyPath, targetPropertyPath, true);
            }
        }


        public static DateTime GetDirectoryLastWriteTime(string path)
        {
            return Directory.GetLastWriteTime(path);
        }

        public static DateTime GetDirectoryCreationTime(string path)
        {
            return Directory.GetCreationTime(path);
        }

        public static void SetFileSystemAttributes(string resourceFileSystemPath, bool? hidden, bool? readOnly)
        {
            FileAttributes oldAttributes = File.GetAttributes(resourceFileSystemPath);
            FileAttributes newAttributes = MergeFileSystemAttributes(oldAttributes, hidden, readOnly);
            File.SetAttributes(resourceFileSystemPath, newAttributes);
        }

        static FileAttributes MergeFileSystemAttributes(FileAttributes oldAttributes, bool? hidden, bool? readOnly)
        {
            // A null flag leaves that attribute unchanged. True sets it, false clears it, and all
            // other attributes are kept.
            if (hidden.HasValue)
            {
                var oldHidden = (oldAttributes & FileAttributes.Hidden) != 0;
                if (hidden.Value && !oldHidden)
                    oldAttributes |= FileAttributes.Hidden;
                if (!hidden.Value & oldHidden)
                    oldAttributes &= ~FileAttributes.Hidden;
            }

            if (readOnly.HasValue)
            {
                var oldReadOnly = (oldAttributes & FileAttributes.ReadOnly) != 0;
                if (readOnly.Value && !oldReadOnly)
                    oldAttributes |= FileAttributes.ReadOnly;
                if (!readOnly.Value & oldReadOnly)
                    oldAttributes &= ~FileAttributes.ReadOnly;
            }

            return oldAttributes;
        }

        public static bool IsFileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool IsDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static ExistResult IsPathExists(string fileSystemPath)
        {
            if (File.Exists(fileSystemPath))
                return ExistResult.ExistAsFile;
            if (Directory.Exists(fileSystemPath))
                return ExistResult.ExistAsDirectory;

            return ExistResult.NotExist;
        }

        /// <summary>
        /// Returns the path as it exists on disk, directories with a trailing separator and files
        /// without, or null when nothing matches. FileCopyAsync tells a folder from a file by that
        /// trailing separator.
        /// </summary>
        internal static string? GetValidatedFileSystemPath(string path)
        {
            path = IOHelper.ConvertToFileSystemPath(path);

            // Is it an existing directory path?
            if (Directory.Exists(path))
            {
                // 'directory' must only contain actual folder name, which may NOT contain a slash character!
                //      i.e. 'directory' cannot be 'dir1/dir2/'

                // However, we must convert the path to the right OS sensitive representation

                if (!path.EndsWith(Path.DirectorySeparatorChar))
                    return path + Path.DirectorySeparatorChar;
                return path;
            }

            // Is it an existing file path?
            if (File.Exists(path))
            {
                // 'file' must not contain a slash character at the end. I.e. a file name must not ends with a slash
                //      Ending File with slash renders an invalid path 
                //      i.e. 'file' cannot be 'dir1/dir2/file.txt/'

                if (!path.EndsWith(Path.DirectorySeparatorChar))
                    return path;
                return path.Substring(0, path.Length);
            }

            // no reason to continue for case-insensitive side on Windows OS ?!
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return null;

            // Case-insensitive check: We need it only in Unix Environments; Windows paths are case-insensitive.

            // lets check folder names are matched case-insensitive (recursively)
            var parentPath = Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar));
            // A root or a bare name has no parent to search, so resolution stops.
            if (string.IsNullOrEmpty(parentPath))
                return null;

            // Each parent is resolved the same way, recursively up to the root, so every segment
            // may differ in case from what is on disk.
            parentPath = GetValidatedFileSystemPath(parentPath);
            if (string.IsNullOrEmpty(parentPath))
                return null;

            var filterName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
            var directories = Directory.GetDirectories(parentPath);
            // Directories are checked before files. When several names differ only in case, the
            // first match in enumeration order wins.
            foreach (var directory in directories)
            {
                if (Path.GetFileName(directory).Equals(filterName, StringComparison.OrdinalIgnoreCase))
                    return directory + Path.DirectorySeparatorChar;
            }

            var files = Directory.GetFiles(parentPath);
            foreach (var file in files)
            {
                if (Path.GetFileName(file).Equals(filterName, StringComparison.OrdinalIgnoreCase))
                    return file;
            }

            return null;
        }

        public static async Task ReadContentToStreamAsync(string fileSystemPath, long? startByte, long? endByte /* included */, Stream stream)
        {
            var file = new FileInfo(fileSystemPath);
            await TolerateFileReadAsync(file);

            try
            {
                // Data is copied in 4096-byte chunks, so the whole file is never held in memory.
                var buffSize = 4096;
                using (FileStream originalFileStream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] buffer = new byte[buffSize];

                    var startOffset = !startByte.HasValue ? 0 : (int)startByte.Value;

                    var finishOffset = !endByte.HasValue ? (int)originalFileStream.Length : (int)endByte.Value + 1;

                    originalFileStream.Seek(startOffset, SeekOrigin.Begin);
                    int bytesRead;

                    do
                    {
                        // Once startOffset reaches finishOffset the request size drops to 0,
                        // ReadAsync returns 0 and the loop ends. Reaching end of file earlier ends
                        // it the same way.
                        int numBytesToRead = ((finishOffset - startOffset) > buffSize) ? buffSize : finishOffset - startOffset;

                        bytesRead = await originalFileStream.ReadAsync(buffer, 0, numBytesToRead);

                        if (bytesRead > 0)
                            await stream.WriteAsync(buffer, 0, bytesRead);

                        startOffset += bytesRead;
                    } while (bytesRead > 0);
                }
            }
            catch (IOException e)
            {
                throw new Exception("IO Error occurred while reading file " + fileSystemPath + " to stream", e);
            }
        }


        /// <summary>
        /// Asynchronous Method. Reads content it file and copies the content to Byte buffer.
        /// Please note that, if End byte is negative, that's mean the reading covers the end of the file.
        /// </summary>
        public static async Task<byte[]> ReadFileContentToBufferAsync(string fileSystemPath, long? inpStartByte, long? inpEndByte)
        {
            // wait until file released by other processes
            await TolerateFileReadAsync(new FileInfo(fileSystemPath));

            try
            {
                byte[] bytes;
                using (FileStream fs = new FileStream(fileSystemPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long startByte;
                    long endByte = fs.Length - 1;

                    if (inpEndByte != null && inpEndByte < 0)
                    {
                        var temp = fs.Length - 1;
                        // A negative end byte selects a tail of the file. For a 100-byte file and
                        // -10, startByte is 99 - 10 = 89 and bytes 89 through 99 are returned, 11
                        // in all.
                        startByte = temp + inpEndByte ?? 0;
                        endByte = fs.Length - 1;
                    }
                    else
                    {
                        startByte = inpStartByte ?? 0;
                        endByte = inpEndByte != null ? (long)inpEndByte : fs.Length - 1;
                    }

                    // Both ends are inclusive, so 0..99 gives 100 bytes. An empty file gives
                    // endByte -1 and a zero-length array. Convert.ToInt32 throws OverflowException
                    // when the range does not fit in an int.
                    int numBytesToRead = Convert.ToInt32(endByte - startByte) + 1;

                    if (startByte > 0)
                        fs.Seek(startByte, SeekOrigin.Begin);

                    bytes = new byte[numBytesToRead];
                    int numBytesRead = 0;
                    while (numBytesToRead > 0)
                    {
                        // Read may return anything from 0 to numBytesToRead.
                        var n = await fs.ReadAsync(bytes, numBytesRead, numBytesToRead);
                        // Break when the end of the file is reached.
                        if (n == 0)
                            break;
                        // If the file ends early the loop stops, and the array keeps its requested
                        // size with the unread bytes left zero.
                        numBytesRead += n;
                        numBytesToRead -= n;
                    }
                }

                return bytes;
            }
            catch (IOException ex)
            {
                throw new Exception("IO Error occurred while reading file " + fileSystemPath + " to buffer.", ex);
            }
        }

        /// <summary>
        /// Return True when the file is locked. False for no-locked, handled.
        /// </summary>
        static bool IsFileLockedForRead(FileInfo file)
        {
            try
            {
                // A missing file raises FileNotFoundException, which is an IOException, so it
                // counts as locked. Only IOException is caught; others such as
                // UnauthorizedAccessException reach the caller.
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// 10 seconds wait to release file for read.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        static async Task TolerateFileReadAsync(FileInfo file)
        {
            // Wait for target file to be readable
            var tryCount = 50;
            // 50 tries 200 ms apart give the 10 seconds in the summary. A file that does not exist
            // therefore costs the full wait before the exception.
            while (IsFileLockedForRead(file) && tryCount > 0)
            {
                // ReSharper disable once MethodSupportsCancellation
                await Task.Delay(200);
                tryCount--;
            }

            // The exception replaces the IOException that the probe swallowed, so the original
            // cause is not carried along.
            if (tryCount == 0)
                throw new Exception("File cannot be opened for READ. path: " + file.FullName);
        }

        public static async Task WriteFileContentFromBufferAsync(string fileSystemPath, byte[] fileContent)
        {
            // wait until file released by other processes
            var file = new FileInfo(fileSystemPath);
            // Because the write probe creates a missing file, the CreateNew branch below runs only
            // when the file disappears again before the Exists check.
            await TolerateFileWriteAsync(file);

            // refresh exists flag, in case, file deleted just between we checked wait for ready flag and next line
            file.Refresh();
            if (File.Exists(fileSystemPath))
            {
                using (FileStream fs = file.Open(FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    await fs.WriteAsync(fileContent, 0, fileContent.Length);
                    // Drops whatever the old file held beyond the new content: writing 4 bytes
                    // over a 10-byte file leaves a 4-byte file.
                    fs.SetLength(fileContent.Length);
                    await fs.FlushAsync();
                }
            }
            else
            {
                using (FileStream fs = file.Open(FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    await fs.WriteAsync(fileContent, 0, fileContent.Length);
                    await fs.FlushAsync();
                }
            }
        }

        static async Task TolerateFileWriteAsync(FileInfo file)
        {
            // Wait for target file to be over-writable (i.e. can be deleted)
            var tryCount = 50;
            while (IsFileLockedForWrite(file) && tryCount > 0)
            {
                await Task.Delay(200);
                tryCount--;
            }

            if (tryCount == 0)
                throw new Exception("File is locked for WRITE on file system, cannot be opened for Write.  Path : " + file.FullName);
        }

        static bool IsFileLockedForWrite(FileInfo file)
        {
            try
            {
                file.Refresh();

                // file exist on file-system ? 
                if (file.Exists)
                {
                    using (FileStream stream = file.Open(FileMode.Open, FileAccess.Write, FileShare.None))
                        stream.Close();
                }
                else
                {
                    // Probing a missing file creates it empty with CreateNew, so after a
                    // successful wait the target always exists. If another process creates it
                    // first, CreateNew throws IOException and the file counts as locked until the
                    // next probe sees it.
                    using (FileStream stream = file.Open(FileMode.CreateNew, FileAccess.Write, FileShare.None))
                        stream.Close();
                }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }

            //file is not locked
            return false;
        }


        /// <summary>
        /// Asynchronously enumerates the directories of path.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="cancellationToken">Cancels iteration after the specified directory.</param>
        /// <returns></returns>
        public static async IAsyncEnumerable<string> EnumerateDirectoriesAsync(string directoryPath, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            IEnumerable<string> paths;
            try
            {
                // The listing is taken inside try because C# forbids yield return inside a try
                // block that has a catch. Errors raised later, while the foreach below iterates,
                // reach the caller unwrapped.
                paths = await Task.FromResult<IEnumerable<string>>(Directory.EnumerateDirectories(directoryPath));
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Exception("[1004] Unauthorized access exception : " + e.Message, e);
            }
            catch (PathTooLongException e)
            {
                throw new Exception("[1005] Path too long exception : " + e.Message, e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new Exception("[1006] Directory not found : " + e.Message, e);
            }
            catch (IOException e)
            {
                throw new Exception($"[{AppErrorCode.IOException}] IO error : " + e.Message, e);
            }


            foreach (var path in paths)
            {
                // Checked before each item, so cancellation surfaces as OperationCanceledException
                // between items.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    break;
                }

                yield return path;
            }
        }


        /// <summary>
        /// Asynchronously enumerates the files of directory path.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="cancellationToken">Cancels iteration after the specified file.</param>
        /// <returns></returns>
        public static async IAsyncEnumerable<string> EnumerateFilesAsync(string directoryPath, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            IEnumerable<string> paths;
            try
            {
                // Same pattern as directory enumeration: only errors raised while creating the
                // listing get the numbered messages.
                paths = await Task.FromResult<IEnumerable<string>>(Directory.EnumerateFiles(directoryPath));
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Exception("[1004] Unauthorized access exception : " + e.Message, e);
            }
            catch (PathTooLongException e)
            {
                throw new Exception("[1005] Path too long exception : " + e.Message, e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new Exception("[1006] Directory not found : " + e.Message, e);
            }
            catch (IOException e)
            {
                throw new Exception($"[{AppErrorCode.IOException}] IO error : " + e.Message, e);
            }

            foreach (var path in paths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    break;
                }

                yield return path;
            }
        }
    }
}
