/*
 * Immutable snapshot of one version of a resource: the constructor copies each argument into a
 * readonly field and the properties only read them back, so a change needs a new instance.
 */
using System;

namespace Obroren.WebDAV.Abstractions;

public class DavVersionInfo : IDavVersionInfo
{

    private readonly DateTime _lastModified;
    public DateTime LastModified => _lastModified;
    private readonly long _contentLength;
    public long ContentLength => _contentLength;
    private readonly string _versionLabel;
    public string VersionLabel => _versionLabel;
    private readonly string _creatorDisplayName;
    public string CreatorDisplayName => _creatorDisplayName;

    private readonly string _versionStatus;
    public string VersionStatus => _versionStatus;
    private readonly string _successorVersionLabel;
    public string SuccessorVersionLabel => _successorVersionLabel;

    private readonly bool _checkedIn;
    public bool CheckedIn => _checkedIn;
    private readonly bool _checkedOut;
    public bool CheckedOut => _checkedOut;

    /// <summary>
    /// Comment and CheckSum are the only nullable values; the other strings are declared
    /// non-nullable, though the constructor does not check them.
    /// </summary>
    private readonly string? _comment;
    public string? Comment=> _comment;
    private readonly string? _CheckSum;
    public string? CheckSum => _CheckSum;

    /// <summary>
    /// Parameter order differs from field order, with versionLabel first; checkedIn and checkedOut
    /// are stored as given, with no check that they agree.
    /// </summary>
    public DavVersionInfo(
       string versionLabel,
        DateTime lastModified,
        long contentLength,
        string creatorDisplayName,
        string versionStatus, 
        string successorVersionLabel,
        bool checkedIn,
        bool checkedOut,
        string? comment,
        string? checkSum)
    {
        _lastModified = lastModified;
        _contentLength = contentLength;
        _versionLabel = versionLabel;
        _creatorDisplayName = creatorDisplayName;
        _versionStatus = versionStatus;
        _successorVersionLabel = successorVersionLabel;
        _checkedIn = checkedIn;
        _checkedOut = checkedOut;
        _comment = comment;
        _CheckSum = checkSum;
    }
}
