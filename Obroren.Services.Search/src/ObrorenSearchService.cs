/*
 * Wraps an inner SearcherService, built once in the constructor from a Lucene searcher, an index
 * directory taken from startup settings and a logger, and forwards each search to it.
 */
using Obroren.Base;
using Obroren.Indexer.LuceneCore;
using Obroren.Library.Indexing;
using Obroren.SearchService.Abstractions;
using Microsoft.Extensions.Logging;

namespace Obroren.Services.Search;

public class ObrorenSearchService : ISearchService
{
    private readonly ISearchService _searchService;
    private readonly ISettingStore _settingStore;

    public ObrorenSearchService(
        ISettingStore settingStore,
        ILoggerFactory loggerFactory)
    {
        _settingStore = settingStore;

        // Despite its name, this variable holds the logger, typed for ISearchService, that the
        // inner service receives.
        var contentSearcher = LoggerFactoryExtensions.CreateLogger<ISearchService>(loggerFactory);

        var contentIndexer = new LuceneContentSearcher();
        // The index location is read from startup settings once, here at construction.
        var indexerConfiguration = new IndexerConfiguration(new DcDirectoryHelper(_settingStore.StartupSettings.IndexLocation));

        _searchService = new SearcherService(contentIndexer, indexerConfiguration, contentSearcher);
    }
    /// <summary>
    /// As an explicit interface implementation, this is callable only through an ISearchService
    /// reference, and it passes the parameters and token unchanged to the inner service.
    /// </summary>
    Task<IEnumerable<ISearchResult>> ISearchService.SearchAsync(
        SearchParameters searchParameters,
        CancellationToken cancellationToken)
    {
        return _searchService.SearchAsync(searchParameters, cancellationToken);
    }
}
