/*
 * Single search hit: the matching resource path and its ETag.
 */
using Obroren.Types;

namespace Obroren.Abstractions
{
    public interface ISearchResult
    {
        ResourcePath Path { get; }

        string ETag { get; }
    }
}
