/*
 * Keeps a file store's tree of collections and entries in a database through FileStoreDbContext,
 * while file bytes live in blobs that ContentOperations writes, reads and deletes by checksum.
 * Each resource row is found by its FullPath and linked to its parent by ParentPath. Entries also
 * carry a current checksum and version label, plus ResourceVersion rows for archived versions and
 * for one working copy under a reserved label. Methods create and dispose their own context per
 * call, so nothing is shared between calls except the database and the blob store. Methods that
 * drop content save their database changes first and delete blobs only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.EntityFrameworkCore;

namespace Obroren.Storage.Database
{
    /// <summary>
    /// Static entry point for database work on resources. Its only fields are the two label
    /// constants, and each method that queries the database creates its own FileStoreDbContext and
    /// disposes it before returning.
    /// </summary>
    internal static class DBStorage
    {
        /// <summary>
        /// Reserved label of the ResourceVersion row that serves as an entry's working copy.
        /// GetAllVersionsAsync leaves this row out of the version list.
        /// </summary>
        private const string WorkspaceCopyVersionLabel = "000.000.0000";
        /// <summary>
        /// Label given to a new entry when CreateFileInternalAsync receives a null or empty version
        /// label.
        /// </summary>
        private const string FirstVersionLabel = "001.000.0000";

        /// <summary>
        /// Creates the schema if needed. When no row with an empty FullPath exists, it inserts two
        /// collection rows, one with an empty path and one for "/", both with an empty ParentPath.
        /// Only the empty-path row is checked, so the pair is written together in a single
        /// SaveChanges.
        /// </summary>
        public static void EnsureCreated()
        {
            using var dbContext = new FileStoreDbContext();
            dbContext.Database.EnsureCreated();

            if (dbContext.Resources.FirstOrDefault(r => r.FullPath == string.Empty) == null)
            {
                // One timestamp is shared by both rows so their creation and modification dates
                // match.
                var utcNow = DateTime.UtcNow;

                dbContext.Resources.Add(new Resource
                {
                    FullPath = string.Empty,
                    ParentPath = string.Empty,
                    Name = string.Empty,
                    ContentLength = 0,
                    CreationDate = utcNow,
                    ModificationDate = utcNow,
                    IsCollection = true,
                    VersionLabel = string.Empty
                });

                dbContext.Resources.Add(new Resource
                {
                    FullPath = "/",
                    ParentPath = string.Empty,
                    Name = string.Empty,
                    ContentLength = 0,
                    CreationDate = utcNow,
                    ModificationDate = utcNow,
                    IsCollection = true,
                    VersionLabel = string.Empty
                });

                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// AsAsyncEnumerable streams rows from the table and AnyAsync applies the exact path match
        /// on the client, stopping at the first hit. The entry and existence checks below look up
        /// rows the same way.
        /// </summary>
        public static async Task<bool> IsCollectionExistsAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            return await dbContext.Resources.AsAsyncEnumerable().AnyAsync(r => r.FullPath == resourcePath && r.IsCollection);
        }

        public static async Task<bool> IsEntryExistsAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            return await dbContext.Resources.AsAsyncEnumerable().AnyAsync(r => r.FullPath == resourcePath && !r.IsCollection);
        }

        /// <summary>
        /// Reports one of three states from a single lookup, so callers such as MoveCollectionAsync
        /// and CopyCollectionAsync can tell a collection from an entry without a second query.
        /// </summary>
        public static async Task<ExistResult> IsExistsAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                return ExistResult.NotExists;

            return resource.IsCollection ? ExistResult.Collection : ExistResult.Entry;
        }

        /// <summary>
        /// Builds a container view for collections and an entry view otherwise; the container path
        /// gets a trailing slash, so the row /docs is reported as /docs/. A missing path yields a
        /// failed Result carrying a NotFound exception instead of a throw. Both views carry a tag
        /// computed by CalculateETag.
        /// </summary>
        public static async Task<Result<IResourceInfo>> GetResourceInfoAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();

            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                return Result<IResourceInfo>.Fail(new ObrorenException(HttpStatusCode.NotFound, "Resource not found"));

            // Collections take the first branch, so their empty version label never reaches
            // VersionNumber.Parse; only entry labels are parsed.
            return Result<IResourceInfo>.Ok(resource.IsCollection
                ? ResourceInfo.Container(resource.Id, new ContainerPath(resource.FullPath + "/"), resource.CreationDate, resource.IsHidden, resource.IsReadOnly, CalculateETag(resource))
                : new ResourceInfo(resource.Id, new EntryPath(resource.FullPath), resource.CreationDate, resource.ModificationDate, resource.IsHidden, resource.IsReadOnly, resource.ContentLength,
                    resource.CheckSum, CalculateETag(resource), VersionNumber.Parse(resource.VersionLabel))
            );
        }

        /// <summary>
        /// Creates missing ancestors first by recursing on the parent path, so /a/b/c with only /
        /// present creates /a, then /a/b, then /a/b/c. Backslashes from GetDirectoryName become
        /// slashes to match stored paths. The recursion stops at an existing parent or when
        /// GetDirectoryName returns null for a root path. The returned count covers only this
        /// call's own SaveChangesAsync.
        /// </summary>
        public static async Task<int> CreateCollectionAsync(string resourcePath, DateTime creationDate)
        {
            var parentPath = Path.GetDirectoryName(resourcePath)?.Replace('\\', '/');
            if (parentPath != null && !await IsCollectionExistsAsync(parentPath))
                await CreateCollectionAsync(parentPath, creationDate);

            using var dbContext = new FileStoreDbContext();
            dbContext.Resources.Add(new Resource
            {
                FullPath = resourcePath,
                ParentPath = string.IsNullOrEmpty(parentPath) ? string.Empty : parentPath,
                Name = Path.GetFileName(resourcePath),
                ContentLength = 0,
                CreationDate = creationDate,
                ModificationDate = creationDate,
                IsCollection = true,
                VersionLabel = string.Empty
            });

            return await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns 0 for an unknown path. It refuses with PreconditionFailed while the rows loaded
        /// through SubResources are not empty. Otherwise it returns the number of rows
        /// SaveChangesAsync reports.
        /// </summary>
        public static async Task<int> DeleteCollectionAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            var collection = await dbContext.Resources.Include("SubResources").FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (collection == null)
                return 0;

            if (collection.SubResources.Count > 0)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, "Collection not empty");

            dbContext.Resources.Remove(collection);
            return await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Removes the entry row, then deletes the blobs of its archived versions and of its
        /// current content. The save runs first, so a failed save leaves every blob in place.
        /// Returns the SaveChangesAsync count, or 0 when the path is unknown.
        /// </summary>
        public static async Task<int> DeleteFileAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.Include("Versions").FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                return 0;

            var checkSums = resource.Versions.Select(version => version.CheckSum);
            // The current checksum is held in a local before the row is removed and saved.
            var currentCheckSum = resource.CheckSum;
            dbContext.Resources.Remove(resource);
            var result = await dbContext.SaveChangesAsync();

            foreach (var checkSum in checkSums)
                await ContentOperations.DeleteBlopAsync(checkSum);

            await ContentOperations.DeleteBlopAsync(currentCheckSum);

            return result;
        }

        /// <summary>
        /// The three setters share one pattern. An unknown path returns 0; otherwise one column is
        /// changed, the row is marked modified, and the SaveChangesAsync count is returned. None of
        /// them looks at whether the path is a collection or an entry.
        /// </summary>
        public static async Task<int> SetCreationDateAsync(string resourcePath, DateTime creationDate)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                return 0;

            resource.CreationDate = creationDate;
            dbContext.Resources.Update(resource);
            return await dbContext.SaveChangesAsync();
        }

        public static async Task<int> SetHiddenAsync(string resourcePath, bool value)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                return 0;

            resource.IsHidden = value;
            dbContext.Resources.Update(resource);
            return await dbContext.SaveChangesAsync();
        }

        public static async Task<int> SetReadOnlyAsync(string resourcePath, bool value)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                return 0;

            resource.IsReadOnly = value;
            dbContext.Resources.Update(resource);
            return await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Appends one log row keyed by path; it does not look up the resource first.
        /// </summary>
        public static async Task<int> WriteLogAsync(string resourcePath, DateTime actionDate, string actionBy, string actionType, string value)
        {
            using var dbContext = new FileStoreDbContext();
            dbContext.ResourceLogs.Add(new ResourceLog { FullPath = resourcePath, ActionDate = actionDate, ActionBy = actionBy, ActionType = actionType, Value = value });

            return await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the log rows for one path and one exact action type, oldest first, with the
        /// stored Value as the Message element. The list is materialized before the context is
        /// disposed, so the returned projection does not touch the database.
        /// </summary>
        public static async Task<IEnumerable<(string ActionType, DateTime ActionDate, string ActionBy, string Message)>> GetLogsAsync(string resourcePath, string actionTypeFilter)
        {
            using var dbContext = new FileStoreDbContext();
            var logs = await dbContext.ResourceLogs.AsAsyncEnumerable().Where(log => log.FullPath == resourcePath && log.ActionType == actionTypeFilter)
                .OrderBy(log => log.ActionDate).ToListAsync();
            return logs.Select(log => (log.ActionType, log.ActionDate, log.ActionBy, log.Value));
        }

        /// <summary>
        /// Same as the filtered overload, but returns every action type for the path.
        /// </summary>
        public static async Task<IEnumerable<(string ActionType, DateTime ActionDate, string ActionBy, string Message)>> GetLogsAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            var logs = await dbContext.ResourceLogs.AsAsyncEnumerable().Where(log => log.FullPath == resourcePath)
                .OrderBy(log => log.ActionDate).ToListAsync();
            return logs.Select(log => (log.ActionType, log.ActionDate, log.ActionBy, log.Value));
        }

        /// <summary>
        /// Writes the bytes to the blob store first, then records the entry row with the checksum
        /// WriteBlopAsync returns and the array length as content length.
        /// </summary>
        public static async Task<int> CreateFileAsync(string resourcePath, byte[] content, DateTime creationDate, DateTime modificationDate, string owner, string versionLabel)
        {
            var checkSum = await ContentOperations.WriteBlopAsync(content);

            return await CreateFileInternalAsync(resourcePath, creationDate, modificationDate, content.Length, checkSum, owner, versionLabel);
        }

        /// <summary>
        /// Reads the whole temporary file into memory, then follows the same path as the byte-array
        /// overload.
        /// </summary>
        public static async Task<int> CreateFileAsync(string resourcePath, string tempFilePath, DateTime creationDate, DateTime modificationDate, string owner, string versionLabel)
        {
            var content = File.ReadAllBytes(tempFilePath);
            var checkSum = await ContentOperations.WriteBlopAsync(content);

            return await CreateFileInternalAsync(resourcePath, creationDate, modificationDate, content.Length, checkSum, owner, versionLabel);
        }

        /// <summary>
        /// Returns the current content, or an archived version when version names another label; an
        /// unknown label falls back to the current content. The range is start plus exclusive end:
        /// startByte 10 and endByte 20 copy 10 bytes from offset 10. With no range, the array from
        /// the blob store is returned without copying.
        /// </summary>
        public static async Task<byte[]> ReadResourceContentAsync(string resourcePath, string version, long? startByte, long? endByte)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath && !r.IsCollection);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "resource not found.");

            var versionCheckSum = resource.CheckSum;
            // An empty version or the current label needs no lookup because the resource row
            // already holds that checksum.
            if (!string.IsNullOrEmpty(version) && version != resource.VersionLabel)
            {
                var storedVersion = await dbContext.ResourceVersions.AsAsyncEnumerable().FirstOrDefaultAsync(v => v.FullPath == resourcePath && v.VersionLabel == version);
                if (storedVersion != null)
                    versionCheckSum = storedVersion.CheckSum;
            }

            // The whole blob is read before the requested range is cut out of it.
            var fileContent = await ContentOperations.ReadBlopAsync(versionCheckSum);

            var start = 0L;
            long length = fileContent.Length;

            if (startByte != null)
                start = (long)startByte;

            if (endByte != null)
                length = (long)endByte - start;

            if (start == 0 && length == fileContent.Length)
                return fileContent;

            // Array.Copy throws when start plus length runs past the end of the blob.
            var content = new byte[length];
            Array.Copy(fileContent, start, content, 0, length);

            return content;
        }

        /// <summary>
        /// Streams a byte range of the entry's current checksum into the caller's stream and leaves
        /// range handling to ReadBlopAsync. Throws NotFound for a missing entry and returns 1
        /// otherwise.
        /// </summary>
        public static async Task<int> ReadResourceContentAsync(string resourcePath, string version, long? startByte, long? endByte, Stream stream)
        {
            using var dbContext = new FileStoreDbContext();

            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(res => res.FullPath == resourcePath && !res.IsCollection);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Entry not found.");

            await ContentOperations.ReadBlopAsync(resource.CheckSum, startByte, endByte, stream);

            return 1;
        }

        /// <summary>
        /// Builds the version history from every stored ResourceVersion except the working copy,
        /// plus one item for the current content with no successor and an empty comment. The
        /// SortedList orders items by VersionNumber. Its Add throws ArgumentException when two
        /// items share a label, so the current label must not also be stored as an archived
        /// version.
        /// </summary>
        public static async Task<SortedList<VersionNumber, IVersionInfo>> GetAllVersionsAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath && !r.IsCollection);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Entry not found.");

            var result = new SortedList<VersionNumber, IVersionInfo>();
            var items = await dbContext.ResourceVersions.AsAsyncEnumerable().Where(v => v.FullPath == resourcePath).OrderBy(v => v.VersionLabel).ToListAsync();
            // Archived items keep their successor label, which PublishWorkspaceCopyAsync sets when
            // it archives with keepOld.
            foreach (var version in items.Where(v => v.VersionLabel != WorkspaceCopyVersionLabel))
                result.Add(new VersionNumber(version.VersionLabel),
                    new VersionInfo(
                        new VersionNumber(version.VersionLabel),
                        version.CreationDate,
                        version.ContentLength,
                        version.Owner,
                        string.Empty,
                        string.IsNullOrEmpty(version.SuccessorVersionLabel) ? null : new VersionNumber(version.SuccessorVersionLabel),
                        version.Comment,
                        version.CheckSum
                    ));

            result.Add(new VersionNumber(resource.VersionLabel),
                new VersionInfo(
                    new VersionNumber(resource.VersionLabel),
                    resource.CreationDate,
                    resource.ContentLength,
                    resource.Owner,
                    string.Empty,
                    null,
                    string.Empty,
                    resource.CheckSum
                ));

            return result;
        }

        /// <summary>
        /// Makes the working copy mirror the current content. It adds a working-copy row pointing
        /// at the current blob, or overwrites an existing one with the current length, date,
        /// checksum and owner. Afterwards the copy and the entry share one blob, which is why the
        /// methods that later drop the copy compare checksums before deleting.
        /// </summary>
        public static async Task<int> CreateWorkspaceCopyAsync(string resourcePath, string versionNumber)
        {
            var deleteBlopCheckSum = string.Empty;

            using var dbContext = new FileStoreDbContext();

            var resource = await dbContext.Resources.Include(r => r.Versions).FirstOrDefaultAsync(r => r.FullPath == resourcePath && r.IsCollection == false);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Entry not found.");

            var copy = resource.Versions.Where(rv => rv.FullPath == resourcePath && rv.VersionLabel == WorkspaceCopyVersionLabel).FirstOrDefault();
            if (copy == null)
                resource.Versions.Add(new ResourceVersion
                {
                    FullPath = resourcePath,
                    VersionLabel = WorkspaceCopyVersionLabel,
                    ContentLength = resource.ContentLength,
                    CreationDate = resource.CreationDate,
                    CheckSum = resource.CheckSum,
                    Owner = resource.Owner,
                    Comment = string.Empty
                });
            else
            {
                var previousCheckSum = copy.CheckSum;

                copy.ContentLength = resource.ContentLength;
                copy.CreationDate = resource.CreationDate;
                copy.CheckSum = resource.CheckSum;
                copy.Owner = resource.Owner;
                copy.Comment = string.Empty;
                dbContext.ResourceVersions.Update(copy);

                // The blob the copy pointed at before is deleted only if it differs from the
                // current one, and only after the save succeeds.
                if (previousCheckSum != resource.CheckSum)
                    deleteBlopCheckSum = previousCheckSum;
            }

            await dbContext.SaveChangesAsync();

            if (deleteBlopCheckSum.Length > 0)
                await ContentOperations.DeleteBlopAsync(deleteBlopCheckSum);

            return 1;
        }

        /// <summary>
        /// Removes the working-copy row if there is one and deletes its blob unless the entry's
        /// current content has the same checksum. Returns 1 whether or not a copy existed; a
        /// missing entry throws NotFound.
        /// </summary>
        public static async Task<int> DeleteWorkspaceCopyAsync(string resourcePath)
        {
            var deleteBlopCheckSum = string.Empty;

            using var dbContext = new FileStoreDbContext();

            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath && !r.IsCollection);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Entry not found.");

            var copy = dbContext.ResourceVersions.AsQueryable().Where(rv => rv.FullPath == resourcePath && rv.VersionLabel == WorkspaceCopyVersionLabel).FirstOrDefault();
            if (copy != null)
            {
                if (copy.CheckSum != resource.CheckSum)
                    deleteBlopCheckSum = copy.CheckSum;

                dbContext.ResourceVersions.Remove(copy);
                await dbContext.SaveChangesAsync();
            }

            if (deleteBlopCheckSum.Length > 0)
                await ContentOperations.DeleteBlopAsync(deleteBlopCheckSum);

            return 1;
        }

        /// <summary>
        /// Turns the working copy into the current content under versionLabel. The entry takes the
        /// copy's length, creation date and checksum, and the current UTC time as modification
        /// date. The working-copy row stays in place and still points at the blob that is now
        /// current, so a later DeleteWorkspaceCopyAsync keeps that blob.
        /// </summary>
        public static async Task<int> PublishWorkspaceCopyAsync(string resourcePath, string versionLabel, string publishedBy, string comment, string status, bool keepOld)
        {
            var deleteBlopCheckSum = string.Empty;

            using var dbContext = new FileStoreDbContext();

            var resource = await dbContext.Resources.Include(r => r.Versions).FirstOrDefaultAsync(r => r.FullPath == resourcePath && r.IsCollection == false);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Entry not found.");

            var copy = resource.Versions.Where(rv => rv.FullPath == resourcePath && rv.VersionLabel == WorkspaceCopyVersionLabel).FirstOrDefault();
            if (copy == null)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, "workspace copy not found.");

            // With keepOld the current content becomes an archived version that names the new
            // label as its successor. Otherwise the current blob is dropped after the save, unless
            // the working copy uses the same blob.
            if (keepOld)
            {
                resource.Versions.Add(new ResourceVersion
                {
                    FullPath = resource.FullPath,
                    VersionLabel = resource.VersionLabel,
                    CheckSum = resource.CheckSum,
                    CreationDate = resource.CreationDate,
                    ContentLength = resource.ContentLength,
                    Comment = string.Empty,
                    Owner = resource.Owner,
                    SuccessorVersionLabel = versionLabel
                });
            }
            else if (resource.CheckSum != copy.CheckSum)
            {
                deleteBlopCheckSum = resource.CheckSum;
            }

            // Taking the copy's creation date, checksum and a new modification date changes the
            // result of CalculateETag for this entry.
            resource.ContentLength = copy.ContentLength;
            resource.CreationDate = copy.CreationDate;
            resource.ModificationDate = DateTime.UtcNow;
            resource.CheckSum = copy.CheckSum;
            resource.VersionLabel = versionLabel;
            dbContext.Resources.Update(resource);

            // Blob deletion waits for the save, so a failed save keeps the old content readable.
            await dbContext.SaveChangesAsync();

            if (deleteBlopCheckSum.Length > 0)
                await ContentOperations.DeleteBlopAsync(deleteBlopCheckSum);

            return 1;
        }

        /// <summary>
        /// Stores new working-copy content. The bytes go to the blob store first, then a
        /// working-copy row is created or updated to point at the returned checksum. When an
        /// existing copy pointed at a different checksum, that older blob is deleted once the save
        /// succeeds; if WriteBlopAsync returns the same checksum as before, nothing is deleted.
        /// </summary>
        public static async Task<int> WriteWorkspaceCopyAsync(string resourcePath, byte[] fileContent, DateTime creationDate)
        {
            var path = resourcePath;
            var previousCheckSum = string.Empty;

            using var dbContext = new FileStoreDbContext();

            var resource = await dbContext.Resources.Include("Versions").FirstOrDefaultAsync(r => r.FullPath == resourcePath && r.IsCollection == false);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Entry not found.");

            var copy = dbContext.ResourceVersions.AsQueryable().Where(rv => rv.FullPath == resourcePath && rv.VersionLabel == WorkspaceCopyVersionLabel).FirstOrDefault();
            if (copy == null)
            {
                var checkSum = await ContentOperations.WriteBlopAsync(fileContent);

                // The new row is added through the loaded Versions navigation of the tracked
                // entry, which ties it to this entry when saved.
                resource.Versions.Add(new ResourceVersion
                {
                    FullPath = path,
                    VersionLabel = WorkspaceCopyVersionLabel,
                    ContentLength = fileContent.Length,
                    CreationDate = creationDate,
                    CheckSum = checkSum,
                    Owner = resource.Owner,
                    Comment = string.Empty
                });
            }
            else
            {
                var checkSum = await ContentOperations.WriteBlopAsync(fileContent);
                var oldCheckSum = copy.CheckSum;

                copy.ContentLength = fileContent.Length;
                copy.CreationDate = creationDate;
                copy.CheckSum = checkSum;
                copy.Owner = resource.Owner;
                copy.Comment = string.Empty;
                dbContext.ResourceVersions.Update(copy);

                if (oldCheckSum != checkSum)
                    previousCheckSum = oldCheckSum;
            }

            await dbContext.SaveChangesAsync();

            if (previousCheckSum.Length > 0)
                await ContentOperations.DeleteBlopAsync(previousCheckSum);

            return 1;
        }

        /// <summary>
        /// Reads the temporary file fully and delegates to the byte-array overload.
        /// </summary>
        public static async Task<int> WriteWorkspaceCopyAsync(string resourcePath, string tempFilePath, DateTime creationDate)
            => await WriteWorkspaceCopyAsync(resourcePath, await File.ReadAllBytesAsync(tempFilePath), creationDate);

        /// <summary>
        /// Moves a collection subtree by copying and deleting. Moving /a, holding /a/f.txt and
        /// /a/b, to /x as a2 creates /x/a2, moves /a/f.txt to /x/a2/f.txt, recurses to build
        /// /x/a2/b, and then deletes /a. A source that is an entry passes the existence check here
        /// but fails in CopyCollectionAsync with NotFound.
        /// </summary>
        public static async Task<int> MoveCollectionAsync(string sourcePath, string targetCollectionPath, string targetName, CancellationToken cancellationToken)
        {
            if (await IsExistsAsync(sourcePath) == ExistResult.NotExists)
                throw new ObrorenException(HttpStatusCode.NotFound, "Source path not found.");

            // read all direct sub items
            var subResources = new List<(string Path, bool IsCollection, DateTime ModificationDate, DateTime CreationDate, bool IsHidden, bool IsReadOnly, long Length, string CheckSum)>();
            // Children are collected into a list before any change, so the listing is not affected
            // by rows the moves add and remove.
            await foreach (var r in EnumerateSubItemsAsync(sourcePath, cancellationToken))
                subResources.Add(r);
            // Cancellation is checked between steps and surfaces as OperationCanceledException.
            // Steps already saved stay saved, so a cancelled move can leave the subtree split
            // between source and target.
            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return 0;
            }

            // create new target colletion
            await CopyCollectionAsync(sourcePath, targetCollectionPath, targetName);

            // copy subresources from the old root colletion to the new root colletion
            var newTargetCollectionPath = targetCollectionPath + "/" + targetName;

            // first copies all entries
            foreach (var subResource in subResources.Where(r => r.IsCollection == false))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return 0;
                }
                // Entries are moved before sub-collections, and each MoveEntryAsync commits on its
                // own.
                await MoveEntryAsync(subResource.Path, newTargetCollectionPath, Path.GetFileName(subResource.Path));
            }

            // second copies all sub collection recursive and all entries
            foreach (var subResource in subResources.Where(r => r.IsCollection == true))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return 0;
                }
                // A zero from a nested move stops this level too, leaving the source collection in
                // place.
                if (await MoveCollectionAsync(subResource.Path, newTargetCollectionPath, Path.GetFileName(subResource.Path), cancellationToken) == 0)
                    return 0;
            }

            // delete the now empty old collection
            await DeleteCollectionAsync(sourcePath);

            return 1;
        }

        /// <summary>
        /// Creates the target collection row and copies the source collection's properties and logs
        /// to the new path; children are left to the caller. It fails with PreconditionFailed when
        /// any ExistResult above NotExists is found at the target, and with NotFound when the
        /// source is not a collection.
        /// </summary>
        private static async Task<int> CopyCollectionAsync(string sourcePath, string targetCollectionPath, string targetName)
        {
            var targetContainerPath = targetCollectionPath + "/" + targetName;
            if (await IsExistsAsync(targetContainerPath) > ExistResult.NotExists)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, "Target Collection allready exists." + targetContainerPath);

            using var dbContext = new FileStoreDbContext();
            var oldContainer = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == sourcePath && r.IsCollection);
            if (oldContainer == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Source Container not found.");

            // Properties and logs are loaded explicitly because the lookup above does not include
            // them.
            await dbContext.Entry(oldContainer).Collection(r => r.Properties).LoadAsync();
            await dbContext.Entry(oldContainer).Collection(r => r.Logs).LoadAsync();

            // The new row keeps the source dates and owner; CheckSum is an empty string because a
            // collection has no content.
            dbContext.Resources.Add(new Resource
            {
                FullPath = targetContainerPath,
                ParentPath = targetCollectionPath,
                Name = targetName,
                ContentLength = 0,
                CreationDate = oldContainer.CreationDate,
                ModificationDate = oldContainer.ModificationDate,
                IsCollection = true,
                CheckSum = string.Empty,
                Owner = oldContainer.Owner,
                VersionLabel = string.Empty
            });

            foreach (var property in oldContainer.Properties?.ToList() ?? new List<ResourceProperty>())
                dbContext.ResourceProperties.Add(new ResourceProperty
                {
                    FullPath = targetContainerPath,
                    Name = property.Name,
                    Value = property.Value
                });

            foreach (var log in oldContainer.Logs?.ToList() ?? new List<ResourceLog>())
                dbContext.ResourceLogs.Add(new ResourceLog
                {
                    FullPath = targetContainerPath,
                    ActionType = log.ActionType,
                    ActionDate = log.ActionDate,
                    ActionBy = log.ActionBy,
                    Value = log.Value
                });

            await dbContext.SaveChangesAsync();
            return 1;
        }

        /// <summary>
        /// Moves one entry by inserting a row at targetCollectionPath/targetName with the same
        /// checksum, so the blob is shared and not copied. Its versions, properties and logs are
        /// cloned and the old row removed, all in one SaveChangesAsync call. The target collection
        /// is neither checked nor created here. Throws NotFound for a missing source and
        /// PreconditionFailed when the target path is taken.
        /// </summary>
        public static async Task<int> MoveEntryAsync(string sourcePath, string targetCollectionPath, string targetName)
        {
            using var dbContext = new FileStoreDbContext();
            var oldEntry = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == sourcePath && !r.IsCollection);
            if (oldEntry == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Source Entry not found.");

            // Versions, properties and logs are loaded explicitly so the loops below can clone
            // them before the old row is removed.
            await dbContext.Entry(oldEntry).Collection(r => r.Versions).LoadAsync();
            await dbContext.Entry(oldEntry).Collection(r => r.Properties).LoadAsync();
            await dbContext.Entry(oldEntry).Collection(r => r.Logs).LoadAsync();

            var targetEntryPath = targetCollectionPath + "/" + targetName;
            if (await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(t => t.FullPath == targetEntryPath) != null)
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, "Target path allready exists." + targetEntryPath);

            dbContext.Resources.Add(new Resource
            {
                FullPath = targetEntryPath,
                ParentPath = targetCollectionPath,
                Name = targetName,
                ContentLength = oldEntry.ContentLength,
                CreationDate = oldEntry.CreationDate,
                ModificationDate = oldEntry.ModificationDate,
                IsCollection = false,
                CheckSum = oldEntry.CheckSum,
                Owner = oldEntry.Owner,
                VersionLabel = oldEntry.VersionLabel
            });

            foreach (var version in oldEntry.Versions?.ToList() ?? new List<ResourceVersion>())
                dbContext.ResourceVersions.Add(new ResourceVersion
                {
                    FullPath = targetEntryPath,
                    VersionLabel = version.VersionLabel,
                    ContentLength = version.ContentLength,
                    CreationDate = version.CreationDate,
                    Owner = version.Owner,
                    CheckSum = version.CheckSum,
                    SuccessorVersionLabel = version.SuccessorVersionLabel,
                    Comment = version.Comment
                });

            foreach (var property in oldEntry.Properties?.ToList() ?? new List<ResourceProperty>())
                dbContext.ResourceProperties.Add(new ResourceProperty
                {
                    FullPath = targetEntryPath,
                    Name = property.Name,
                    Value = property.Value
                });

            foreach (var log in oldEntry.Logs?.ToList() ?? new List<ResourceLog>())
                dbContext.ResourceLogs.Add(new ResourceLog
                {
                    FullPath = targetEntryPath,
                    ActionType = log.ActionType,
                    ActionDate = log.ActionDate,
                    ActionBy = log.ActionBy,
                    Value = log.Value
                });

            // No blob is deleted, because the new row and its cloned versions still hold the same
            // checksums.
            dbContext.Resources.Remove(oldEntry);
            await dbContext.SaveChangesAsync();

            return 1;
        }

        /// <summary>
        /// Sets, replaces or removes one named property. A null value deletes an existing property
        /// and does nothing when none exists; a non-null value inserts or overwrites. Returns 1 for
        /// any existing resource and throws NotFound otherwise.
        /// </summary>
        public static async Task<int> SetPropertyAsync(string resourcePath, string propertyName, string? propertyValue)
        {
            using var dbContext = new FileStoreDbContext();
            var resource = await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath);
            if (resource == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Resource not found.");

            // Properties are matched by exact path and name, so this method keeps at most one row
            // per name.
            var property = dbContext.ResourceProperties.FirstOrDefault(p => p.FullPath == resourcePath && p.Name == propertyName);
            if (property == null)
            {
                if (propertyValue != null)
                {
                    dbContext.ResourceProperties.Add(new ResourceProperty
                    {
                        FullPath = resourcePath,
                        Name = propertyName,
                        Value = propertyValue
                    });
                    await dbContext.SaveChangesAsync();
                }
            }
            else
            {
                if (propertyValue == null)
                {
                    dbContext.ResourceProperties.Remove(property);
                    await dbContext.SaveChangesAsync();
                }
                else
                {
                    property.Value = propertyValue;
                    await dbContext.SaveChangesAsync();
                }
            }

            return 1;
        }

        /// <summary>
        /// Returns the value of one property, or null when it is absent. A missing resource throws
        /// NotFound instead, so null here means the property is not set.
        /// </summary>
        public static async Task<string?> GetPropertyAsync(string resourcePath, string propertyName)
        {
            using var dbContext = new FileStoreDbContext();
            if (await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath) == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Resource not found.");

            var fileProperty = await dbContext.ResourceProperties.AsAsyncEnumerable().FirstOrDefaultAsync(p => p.FullPath == resourcePath && p.Name == propertyName);

            return fileProperty?.Value;
        }

        /// <summary>
        /// Collects the resource's properties into a dictionary keyed by name; Dictionary.Add
        /// throws ArgumentException if two rows share a name. A resource without properties yields
        /// an empty dictionary.
        /// </summary>
        public static async Task<Dictionary<string, string?>> GetAllPropertiesAsync(string resourcePath)
        {
            using var dbContext = new FileStoreDbContext();
            if (await dbContext.Resources.AsAsyncEnumerable().FirstOrDefaultAsync(r => r.FullPath == resourcePath) == null)
                throw new ObrorenException(HttpStatusCode.NotFound, "Resource not found.");

            var fileProperties = await dbContext.ResourceProperties.AsAsyncEnumerable().Where(p => p.FullPath == resourcePath).ToListAsync();
            var result = new Dictionary<string, string?>();
            if (fileProperties == null)
                return result;

            foreach (var property in fileProperties)
                result.Add(property.Name, property.Value);

            return result;
        }

        /// <summary>
        /// Joins creation ticks, modification ticks, content length and checksum with commas and
        /// hashes the text, so a change to any of the four gives a different tag. For example,
        /// ticks 1 and 2, length 5 and checksum abc produce the text 1,2,5,abc before hashing.
        /// </summary>
        private static string CalculateETag(Resource r)
        {
            var builder = new StringBuilder(150);
            builder.Append(r.CreationDate.Ticks.ToString(CultureInfo.InvariantCulture));
            builder.Append(',');
            builder.Append(r.ModificationDate.Ticks.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            builder.Append(r.ContentLength.ToString());
            builder.Append(",");
            builder.Append(r.CheckSum);

            return GetMd5Hash(builder.ToString()).ToUpperInvariant();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with MD5 and writes each of the 16 bytes as two hex digits,
        /// giving a 32-character upper-case string.
        /// </summary>
        private static string GetMd5Hash(string input)
        {
            using var md5Hasher = MD5.Create();
            var data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));

            return sBuilder.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Shared tail of the CreateFileAsync overloads, called after the blob has been written. It
        /// creates missing parent collections the same way CreateCollectionAsync does, then inserts
        /// the entry row. Owner becomes Unknown and the label becomes FirstVersionLabel when those
        /// arguments are null or empty. Returns 1.
        /// </summary>
        private static async Task<int> CreateFileInternalAsync(string resourcePath, DateTime creationDate, DateTime modificationDate, long contentLength, string checkSum, string owner, string versionLabel)
        {
            var parentPath = Path.GetDirectoryName(resourcePath)?.Replace('\\', '/');
            if (parentPath != null && !await IsCollectionExistsAsync(parentPath))
                await CreateCollectionAsync(parentPath, creationDate);

            using var dbContext = new FileStoreDbContext();

            dbContext.Resources.Add(new Resource
            {
                FullPath = resourcePath,
                ParentPath = string.IsNullOrEmpty(parentPath) ? string.Empty : parentPath,
                Name = Path.GetFileName(resourcePath),
                ContentLength = contentLength,
                CreationDate = creationDate,
                ModificationDate = modificationDate,
                IsCollection = false,
                CheckSum = checkSum,
                Owner = string.IsNullOrEmpty(owner) ? "Unknown" : owner,
                VersionLabel = string.IsNullOrEmpty(versionLabel) ? FirstVersionLabel : versionLabel
            });

            await dbContext.SaveChangesAsync();

            return 1;
        }

        /// <summary>
        /// Lists direct sub-collections ordered by full path. An empty collectionPath is mapped to
        /// "/", the ParentPath that top-level items get, so the two root rows, whose ParentPath is
        /// empty, are not returned.
        /// </summary>
        public static async IAsyncEnumerable<(string Path, bool IsCollection, DateTime ModificationDate, DateTime CreationDate, bool IsHidden, bool IsReadOnly, long Length, string CheckSum)> EnumerateSubCollectionsAsync(string collectionPath, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            using var dbContext = new FileStoreDbContext();
            await foreach (var r in dbContext.Resources.AsAsyncEnumerable().Where(r => r.IsCollection && r.ParentPath == (collectionPath.Length == 0 ? "/" : collectionPath)).OrderBy(r => r.FullPath).WithCancellation(cancellationToken))
                yield return (r.FullPath, r.IsCollection, r.ModificationDate, r.CreationDate, r.IsHidden, r.IsReadOnly, r.ContentLength, r.CheckSum);

            // Checking again after the loop turns a cancellation that arrives after the last item
            // into an OperationCanceledException as well.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Same as EnumerateSubCollectionsAsync, but yields entries only.
        /// </summary>
        public static async IAsyncEnumerable<(string Path, bool IsCollection, DateTime ModificationDate, DateTime CreationDate, bool IsHidden, bool IsReadOnly, long Length, string CheckSum)> EnumerateSubEntriesAsync(string collectionPath, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            using var dbContext = new FileStoreDbContext();
            await foreach (var r in dbContext.Resources.AsAsyncEnumerable().Where(r => r.IsCollection == false && r.ParentPath == (collectionPath.Length == 0 ? "/" : collectionPath)).OrderBy(r => r.FullPath).WithCancellation(cancellationToken))
                yield return (r.FullPath, r.IsCollection, r.ModificationDate, r.CreationDate, r.IsHidden, r.IsReadOnly, r.ContentLength, r.CheckSum);

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Lists both collections and entries directly under a path, ordered by full path;
        /// MoveCollectionAsync snapshots this listing before moving anything.
        /// </summary>
        public static async IAsyncEnumerable<(string Path, bool IsCollection, DateTime ModificationDate, DateTime CreationDate, bool IsHidden, bool IsReadOnly, long Length, string CheckSum)> EnumerateSubItemsAsync(string collectionPath, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            using (var dbContext = new FileStoreDbContext())
            {
                await foreach (var r in dbContext.Resources.AsAsyncEnumerable().Where(r => r.ParentPath == (collectionPath.Length == 0 ? "/" : collectionPath)).OrderBy(r => r.FullPath).WithCancellation(cancellationToken))
                    yield return (r.FullPath, r.IsCollection, r.ModificationDate, r.CreationDate, r.IsHidden, r.IsReadOnly, r.ContentLength, r.CheckSum);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
