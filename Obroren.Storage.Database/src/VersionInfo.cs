/*
 * A read-only version description that implements IVersionInfo; all of its values are set once by
 * the constructor.
 */
using Obroren.Abstractions;
using Obroren.Types;
using System;

namespace Obroren.Storage.Database;
public class VersionInfo : IVersionInfo
{
    public DateTime LastModified { get; }
    public long ContentLength { get; }
    public VersionNumber VersionNumber { get; }
    public string CreatorDisplayName { get; }
    public string VersionStatus { get; }
    public VersionNumber? SuccessorVersionNumber { get; }
    public string Comment { get; }
    public string CheckSum { get; }

    public VersionInfo(VersionNumber versionNumber, DateTime lastModified, long contentLength, string creatorDisplayName, string? versionStatus, VersionNumber? successorVersionNumber, string? comment, string checkSum)
    {
        // A null or empty creator is rejected; a null status, comment or checksum becomes an empty
        // string, while a null successor stays null.
        if (string.IsNullOrEmpty(creatorDisplayName))
            throw new ArgumentNullException(nameof(creatorDisplayName));
        VersionNumber = versionNumber;
        LastModified = lastModified;
        ContentLength = contentLength;
        CreatorDisplayName = creatorDisplayName;
        VersionStatus = versionStatus ?? String.Empty;
        SuccessorVersionNumber = successorVersionNumber;
        Comment = comment ?? String.Empty;
        CheckSum = checkSum ?? String.Empty;
    }

    /// <summary>
    /// Both check-in flags are fixed to false for every instance.
    /// </summary>
    public bool CheckedIn => false;

    public bool CheckedOut => false;
}
