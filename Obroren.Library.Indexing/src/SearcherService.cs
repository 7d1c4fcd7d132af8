/*
 * Answers searches by passing the parameters to the content searcher together with the index
 * directory path taken from the configuration. A failure is logged and rethrown wrapped, with the
 * original kept as the inner exception.
 */
using Obroren.SearchService.Abstractions;

using Microsoft.Extensions.Logging;

using System.Diagnostics.CodeAnalysis;

namespace Obroren.Library.Indexing
{
    public class SearcherService : ISearchService
    {
        #region privates
        private readonly IContentSearcher _contentSearcher;
        private readonly ILogger _logger;
        
        private readonly IndexerConfiguration _indexerConfiguration;
        #endregion

        #region constructor
        public SearcherService(IContentSearcher contentSearcher, IndexerConfiguration indexerConfiguration, ILogger<ISearchService> logger)
        {
            _contentSearcher = contentSearcher;
            _indexerConfiguration = indexerConfiguration;
            _logger = logger;

        }
        #endregion
        Task<IEnumerable<ISearchResult>> ISearchService.SearchAsync(SearchParameters searchParameters, CancellationToken cancellationToken)
        {
            // Only exceptions thrown while starting the call are caught here. The task is returned
            // without being awaited, so a fault inside it reaches the caller unwrapped.
            try
            {
                return _contentSearcher.SearchAsync(_logger, _indexerConfiguration.IndexDir.DirectoryPath, searchParameters, cancellationToken);
            }
            catch (Exception ex)
            {
                var error = $"Error occurred while searching a term. Error :{ex.Message}";
                _logger.LogError(error);
                throw new Exception(error, ex);
            }
        }

    }
}
