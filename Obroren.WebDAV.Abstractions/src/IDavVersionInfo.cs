namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// One version of an entry, as returned in the list from IDAVImplementor.GetVersionsAsync; Comment
/// is the only nullable member.
/// </summary>
public interface IDavVersionInfo
{
    DateTime LastModified { get; }
    long ContentLength { get; }
    string VersionLabel { get; }
    string CreatorDisplayName { get; }
    string VersionStatus { get; }
    string SuccessorVersionLabel { get; }
    bool CheckedIn { get; }
    bool CheckedOut { get; }
    string? Comment { get; }
    string CheckSum { get; }
}
