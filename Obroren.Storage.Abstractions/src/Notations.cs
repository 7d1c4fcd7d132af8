namespace Obroren.Storage.Abstractions;

/// <summary>
/// Defines types that distinguish collections from binary objects.
/// </summary>
/// <remarks>
/// WEB server treats the addresses with file extensions as different than those without.
/// </remarks>
public static class Notations
{

    /// <summary>
    /// A fixed forward slash, independent of the host platform's own separator.
    /// </summary>
    public const char DirectorySeperator = '/';

}
