/*
 * Search entry point whose results each expose a resource path and an ETag.
 */
namespace Obroren.SearchService.Abstractions;

public interface ISearchService
{
    Task<IEnumerable<ISearchResult>> SearchAsync(SearchParameters searchParameters, CancellationToken cancellationToken);
}

public interface ISearchResult
{
    string Path { get; }
    string ETag { get; }
}
