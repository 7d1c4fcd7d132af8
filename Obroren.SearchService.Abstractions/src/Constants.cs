using System.Diagnostics.CodeAnalysis;

namespace Obroren.SearchService.Abstractions;

/// <summary>
/// GetParentPath and GetResourceName use a literal '/'. This separator must therefore stay '/' for
/// path handling to agree.
/// </summary>
[SuppressMessage("Design", "CA1052:Static holder types should be Static or NotInheritable")]
public static class Constants
{
    /// <summary>
    ///     The separator used in the URI as separation between nodes.
    /// </summary>
    public const char DirectorySeperator = '/';
}
