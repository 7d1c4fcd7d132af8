namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// A resource path that names an entry (no trailing '/').
/// </summary>
public interface IDavEntryPath : IDavResourcePath
{
}
