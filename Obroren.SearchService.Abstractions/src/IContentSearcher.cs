/*
 * Queries an index location, either asynchronously with full SearchParameters or directly for one
 * item's result by its path.
 */
using Microsoft.Extensions.Logging;

namespace Obroren.SearchService.Abstractions;

public interface IContentSearcher
{
    Task<IEnumerable<ISearchResult>> SearchAsync(ILogger logger, string indexLocation, SearchParameters searchParams, CancellationToken cancelToken);
    ISearchResult SearchByPath(string indexDirectoryPath, string itemPath);
}
