namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// A resource path that names a collection (ends with '/').
/// </summary>
public interface IDavCollectionPath : IDavResourcePath
{
}
