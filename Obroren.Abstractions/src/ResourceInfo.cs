/*
 * Carries storage metadata about resources, versions and locks as values. A ResourceInfo is built
 * from a path alone, from all its fields, or through Container for a collection; its collection
 * flag is read from the path rather than stored. A VersionInfo is filled through init setters,
 * usually by Create, and UpdateSuccesor derives a new one instead of changing the old one.
 * ILockInfo, unlike the others, has settable members.
 */
using System;
using Obroren.Types;

namespace Obroren.Abstractions
{
    /// <summary>
    /// What storage knows of one resource, without its content.
    /// </summary>
    public interface IResourceInfo
    {
        Guid Id { get; }
        ResourcePath Path { get; }
        bool IsCollection { get; }
        DateTime CreationDate { get; }
        DateTime LastWriteDate { get; }
        bool IsHidden { get; }
        bool IsReadOnly { get; }
        long ContentLength { get; }
        string ContentCheckSum { get; }
        string ETag { get; }
        VersionNumber VersionNumber { get; }
    }

    /// <summary>
    /// Every property is get-only and is set in the full constructor, which the path-only
    /// constructor and Container both call.
    /// </summary>
    public class ResourceInfo : IResourceInfo
    {
        /// <summary>
        /// Only the path is known: the id is empty, dates are DateTime.MinValue and the version is
        /// VersionNumber.Empty.
        /// </summary>
        public ResourceInfo(ResourcePath path)
            : this(Guid.Empty, path, DateTime.MinValue, DateTime.MinValue, false, false, 0L, string.Empty, string.Empty, VersionNumber.Empty)
        {
        }

        /// <summary>
        /// A null checksum or ETag becomes an empty string, so those two are never null afterwards;
        /// the other values are stored as given, without checks.
        /// </summary>
        public ResourceInfo(Guid id, ResourcePath path, DateTime creationDate, DateTime lastWriteDate, bool isHidden,
            bool isReadOnly, long contentLength, string contentCheckSum, string eTag, VersionNumber versionNumber)
        {
            Id = id;
            Path = path;
            CreationDate = creationDate;
            LastWriteDate = lastWriteDate;
            IsHidden = isHidden;
            IsReadOnly = isReadOnly;
            ContentLength = contentLength;
            ContentCheckSum = contentCheckSum ?? string.Empty;
            ETag = eTag ?? string.Empty;
            VersionNumber = versionNumber;
        }

        /// <summary>
        /// A collection: no content, no checksum and no version; its last write date is its
        /// creation date.
        /// </summary>
        public static ResourceInfo Container(Guid id, ContainerPath path, DateTime creationDate, bool isHidden, bool isReadOnly, string eTag) =>
            new(id, path, creationDate, creationDate, isHidden, isReadOnly, 0L, string.Empty, eTag, VersionNumber.Empty);

        /// <summary>
        /// Guid.Empty when the instance was built from the path alone.
        /// </summary>
        public Guid Id { get; }
        public ResourcePath Path { get; }
        /// <summary>
        /// Follows the path, not a stored flag, so an instance built with a collection path reports
        /// a collection even through the full constructor.
        /// </summary>
        public bool IsCollection => Path.IsCollectionPath;
        public DateTime CreationDate { get; }
        public DateTime LastWriteDate { get; }
        public bool IsHidden { get; }
        public bool IsReadOnly { get; }
        public long ContentLength { get; }
        public string ContentCheckSum { get; }
        public string ETag { get; }
        public VersionNumber VersionNumber { get; }
    }

    /// <summary>
    /// One stored version of a document.
    /// </summary>
    public interface IVersionInfo
    {
        VersionNumber VersionNumber { get; }
        DateTime LastModified { get; }
        long ContentLength { get; }
        string CreatorDisplayName { get; }
        string VersionStatus { get; }
        VersionNumber? SuccessorVersionNumber { get; }
        bool CheckedIn { get; }
        bool CheckedOut { get; }
        string Comment { get; }
        string CheckSum { get; }
    }

    /// <summary>
    /// Strings default to empty, but only Create turns a passed null into empty; an object
    /// initializer that sets null keeps the null.
    /// </summary>
    public class VersionInfo : IVersionInfo
    {
        public VersionNumber VersionNumber { get; init; }
        public DateTime LastModified { get; init; }
        public long ContentLength { get; init; }
        public string CreatorDisplayName { get; init; } = string.Empty;
        public string VersionStatus { get; init; } = string.Empty;
        /// <summary>
        /// May be null, unlike the other members; UpdateSuccesor sets it on a copy.
        /// </summary>
        public VersionNumber? SuccessorVersionNumber { get; init; }
        public bool CheckedIn { get; init; }
        public bool CheckedOut { get; init; }
        public string Comment { get; init; } = string.Empty;
        public string CheckSum { get; init; } = string.Empty;

        public static VersionInfo Create(VersionNumber versionNumber, DateTime lastModified, long contentLength,
            string creatorDisplayName, string versionStatus, VersionNumber? successorVersionNumber, bool checkedIn,
            bool checkedOut, string comment, string checkSum) => new()
        {
            VersionNumber = versionNumber,
            LastModified = lastModified,
            ContentLength = contentLength,
            CreatorDisplayName = creatorDisplayName ?? string.Empty,
            VersionStatus = versionStatus ?? string.Empty,
            SuccessorVersionNumber = successorVersionNumber,
            CheckedIn = checkedIn,
            CheckedOut = checkedOut,
            Comment = comment ?? string.Empty,
            CheckSum = checkSum ?? string.Empty
        };
    }

    /// <summary>
    /// The result is always a new VersionInfo whatever the source type, and the source is only
    /// read; null strings in it come out empty through Create.
    /// </summary>
    public static class VersionInfoExtensions
    {
        /// <summary>
        /// A copy of the version that names the given version as its successor.
        /// </summary>
        public static IVersionInfo UpdateSuccesor(this IVersionInfo v, VersionNumber successor) =>
            VersionInfo.Create(v.VersionNumber, v.LastModified, v.ContentLength, v.CreatorDisplayName, v.VersionStatus,
                successor, v.CheckedIn, v.CheckedOut, v.Comment, v.CheckSum);
    }

    /// <summary>
    /// A lock held on a resource.
    /// </summary>
    public interface ILockInfo
    {
        LockDepth Depth { get; set; }
        bool ForCheckOut { get; set; }
        /// <summary>
        /// Expiry time in UTC.
        /// </summary>
        DateTime LockeduntilUTC { get; set; }
        IResourcePath Lockroot { get; set; }
        string Lockscope { get; set; }
        string Locktoken { get; set; }
        string Locktype { get; set; }
        UserId LockOwner { get; set; }
        UserId UserName { get; set; }
        /// <summary>
        /// Only readable, while every other lock member can also be set.
        /// </summary>
        int TimeOutInSecond { get; }
    }
}
