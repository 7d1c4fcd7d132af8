using System;
using System.Collections.Generic;
using System.Linq;
using Obroren.Abstractions;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using LanguageExt;
using LanguageExt.Common;
using Microsoft.Extensions.Logging;


namespace Obroren.Library.Indexing
{
    /// <summary>
    /// Search service.
    /// </summary>
    public class SearchService : IDisposable, ISearcher
    {
        #region private members

        private readonly IndexerConfiguration indexerConfiguration;
        private readonly Catalog catalog;
        private readonly Indexer indexer;
        private readonly Crawler crawler;
        private readonly Searcher searcher;
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchService" /> class.
        /// </summary>
        /// <param name="config">Indexer configuration.</param>
        /// <param name="searchIndexer">Search index infrastructure.</param>
        /// <param name="crawlerListener">Crawler listener that will listener to the crawler changes and will record that in indexing que</param>
        /// <param name="getContent">Provide the content.</param>
        /// <param name="crawlerQue">Crawler que implementation.</param>
        /// <param name="storage">Storage service.</param>
        /// <param name="getMetaDataCollectionOperation">Get meta data collection of the document operation.</param>
        /// <param name="resourceExistsOperation">Check if the resource exists operation.</param>
        /// <param name="getResourceOperation">Get resource operation.</param>
        public SearchService(IndexerConfiguration config, ISearchIndexer searchIndexer, List<ICrawlerListener> crawlerListener, Func<EntryPath, string> getContent, ICrawlerQue crawlerQue, IStorageService storage, IGetMetaDataCollectionOperation getMetaDataCollectionOperation, IResourceExistsOperation resourceExistsOperation, IGetResourceOperation getResourceOperation)
        {
            // Errors during construction are logged, the parts already built are released and the
            // error is rethrown; every field after the failing step stays null, so Dispose checks each one.
            try
            {
                this.indexerConfiguration = config;

                // The catalog is created first because the indexer is given it.
                this.catalog = new Catalog(this.indexerConfiguration.IndexDir, searchIndexer);

                // The indexer and the searcher both get the first listener that is also an
                // IIndexingQue; if there is none, both receive null.
                this.indexer = new Indexer(

                    searchIndexer: searchIndexer,
                    indexerConfiguration: config,
                    catalog: this.catalog,
                    indexingQue: crawlerListener.Where(c => c is IIndexingQue).FirstOrDefault() as IIndexingQue,
                    storage: storage,
                    getMetaDataCollectionOperation: getMetaDataCollectionOperation,
                    getContent: getContent,
                    getResourceOperation: getResourceOperation
                );

                this.searcher = new Searcher(
                    storage: storage,
                    searchIndexer: searchIndexer,
                    indexerConfiguration: this.indexerConfiguration,
                    indexQue: crawlerListener.Where(c => c is IIndexingQue).FirstOrDefault() as IIndexingQue,
                    resourceExistsOperation: resourceExistsOperation,
                    getResourceOperation: getResourceOperation
                );

                // The crawler receives the whole listener list, including the indexing queue
                // handed to the indexer and the searcher.
                this.crawler = new Crawler
                (
                    logger: this.indexerConfiguration.Logger,
                    crawlerQue: crawlerQue,
                    listeners: crawlerListener,
                    storage: storage
                );


            }
            catch (Exception error)
            {
                this.indexerConfiguration.Logger.LogError(error, $"Error occurred while search service initilization. index path : [{config.IndexDir.DirectoryPath}]");
                this.Dispose(disposing: true);
                throw;
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// Run the search operation.
        /// </summary>
        /// <param name="searchParameters">Search parameters.</param>
        /// <returns>Result with the paths of the found resources. Please check exception for operation failure.</returns>
        public Result<IEnumerable<Result<ResourcePath>>> Run(SearchParameters searchParameters) => this.searcher.Search
        (
            searchParams: searchParameters
        );

        /// <summary>
        /// Get service for updating the indexing.
        /// </summary>
        public Crawler Crawler { get => this.crawler; }
        #endregion

        #region Dispose implementation

        /// <summary>
        /// Finalizer for disposing the source.
        /// </summary>
        ~SearchService() => this.Dispose(disposing: false);


        /// <summary>
        /// Call the dispose method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            // The parts are already released, so the finalizer is not needed after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from the finalizer (disposing false), this does nothing; the parts are
        /// released only through an explicit Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The crawler is released first and the catalog last, after the indexer that was
                // built on it.
                if (this.crawler != null) this.crawler.Dispose();
                if (this.indexer != null) this.indexer.Dispose();
                if (this.searcher != null) this.searcher.Dispose();
                if (this.catalog != null) this.catalog.Dispose();
            }
        }
        #endregion
    }
}
