namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// A snapshot of one resource's attributes; Id, ContentCheckSum and VersionLabel are nullable.
/// PreviewTypes is the only settable member.
/// </summary>
public interface IDavResourceInfo
{
    string? Id { get; }
    IDavResourcePath Path { get; }
    DateTime CreationDate { get; }
    DateTime LastWriteDate { get; }
    bool IsReadOnly { get; }
    bool IsHidden { get; }
    long ContentLength { get; }
    string ETag { get; }
    string? ContentCheckSum { get; }
    bool IsCollection { get; }
    string? VersionLabel { get; }
    List<string>? PreviewTypes { get; set; }
}
