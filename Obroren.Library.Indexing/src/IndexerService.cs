/*
 * Runs one batch pass of index maintenance per call, fed by delegates supplied at construction. A
 * pass first drains the whole removal queue, then dequeues up to 100 documents. Each document's
 * stored ETag is compared with the queued one to decide between skipping it, replacing it or
 * adding it. It then applies all removals before all additions through the content indexer. A busy
 * flag makes overlapping calls return at once, and errors inside a pass are logged rather than
 * thrown.
 */
using Obroren.SearchService.Abstractions;

using Microsoft.Extensions.Logging;

using System.Diagnostics.CodeAnalysis;

namespace Obroren.Library.Indexing
{
    public class IndexerService : IIndexingService
    {
        #region privates
        private readonly ILogger<IIndexingService> _logger;
        /// <summary>
        /// Result of comparing a queued resource with its index entry: same ETag, different ETag,
        /// or no entry at all.
        /// </summary>
        private enum IndexStatus
        {
            IndexedCurrent,
            IndexedChanged,
            NotIndexed,
        }

        private readonly IndexerConfiguration _indexerConfiguration;
        /// <summary>
        /// Returns null when no resource is waiting; that null ends the adding loop.
        /// </summary>
        private readonly Func<(string absolutePath, string etag, string mimeType)?> _indexingDequeue;
        /// <summary>
        /// Returns null or an empty string when nothing is waiting. A trailing '/' marks a folder.
        /// </summary>
        private readonly Func<string> _removalDequeue;
        /// <summary>
        /// Takes a path and an ETag and yields the document to index, or null to skip it.
        /// </summary>
        private readonly Func<string, string, Task<IndexingDocument?>> _getIndexingContent;
        private readonly IContentIndexer _contentIndexer;
        private readonly IContentSearcher _contentSearcher;
        private bool _isBusy = false;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        #endregion

        #region constructor
        public IndexerService(IContentIndexer contentIndexer, IContentSearcher contentSearcher, IndexerConfiguration config, Func<(string path, string etag, string mimeType)?> indexingDequeue, Func<string> removalDequeue, Func<string, string, Task<IndexingDocument?>> getIndexingContent, ILogger<IIndexingService> logger)
        {
            _logger = logger;
            _indexerConfiguration = config;
            _indexingDequeue = indexingDequeue;
            _removalDequeue = removalDequeue;
            _getIndexingContent = getIndexingContent;
            _contentIndexer = contentIndexer;
            _contentSearcher = contentSearcher;
        }

        #endregion

        async Task IIndexingService.ExecuteIndexerAsync(CancellationToken cancelToken)
        {
            // A call made while a pass is still running only logs and returns; it does not wait
            // for that pass.
            if (_isBusy)
            {
                _logger.LogInformation("Indexer busy...");
                return;
            }
            _isBusy = true;
            // IndexerProcessAsync catches its own exceptions, so control returns here and the busy
            // flag is cleared.
            await IndexerProcessAsync(_logger, _indexingDequeue, _removalDequeue, _contentIndexer, _contentSearcher, _getIndexingContent, _indexerConfiguration.IndexDir.DirectoryPath, cancelToken);
            _isBusy = false;
        }

        private static async Task IndexerProcessAsync(
            ILogger logger,
            Func<(string absolutePath, string etag, string mimeType)?> indexingDequeue,
            Func<string> removalDequeue,
            IContentIndexer contentIndexer,
            IContentSearcher contentSearcher,
            Func<string, string, Task<IndexingDocument?>> getIndexingContent,
            string indexPath, 
            CancellationToken cancelToken
            )
        {
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    logger.LogInformation("Indexer process closed.");
                    return;
                }

                // Each entry records whether it names a folder, judged by a trailing '/'. Example:
                // "docs/" becomes ("docs/", true).
                List<(string folderOrPath, bool isfolder)> removalList = new List<(string, bool)>();
                string removePath;
                // The removal queue is drained without a limit, unlike the adding loop below.
                while (!cancelToken.IsCancellationRequested)
                {
                    removePath = removalDequeue.Invoke();
                    if (string.IsNullOrEmpty(removePath))
                    {
                        break;
                    }
                    removalList.Add((removePath, removePath.EndsWith('/')));
                }

                List<IndexingDocument> addingList = new();
                // The cap counts documents actually kept. Replaced duplicates and null or failed
                // fetches do not add to it, so more than 100 items can be dequeued in one pass.
                while (addingList.Count < 100 && !cancelToken.IsCancellationRequested)
                {
                    (string path, string etag, string mimeType)? resource = indexingDequeue.Invoke();
                    if (!resource.HasValue)
                    {
                        break;
                    }

                    var result = contentSearcher.SearchByPath(indexPath, resource.Value.path);
                    IndexStatus status;
                    if (result == null)
                    {
                        status = IndexStatus.NotIndexed;
                    }
                    else
                    {
                        // Example: the index holds ETag "a" and the queue brings "b", which gives
                        // IndexedChanged. If both are "a", the item is skipped.
                        status = result.ETag == resource.Value.etag ? IndexStatus.IndexedCurrent : IndexStatus.IndexedChanged;
                    }

                    switch (status)
                    {
                        // The old entry is queued for removal before the new one is added. An
                        // exception from fetching content is logged, and the pass goes on.
                        case IndexStatus.IndexedChanged:
                            // The old entry's removal stays queued even when the fetch below fails
                            // or returns null.
                            removalList.Add((resource.Value.path, false));
                            // Only the latest queued version of a path is kept within one batch.
                            addingList.RemoveAll(d => resource.Value.path == d.Path);
                            try
                            {
                                var addingDocument = await getIndexingContent.Invoke(resource.Value.path, resource.Value.etag);
                                if (addingDocument != null)
                                {
                                    addingList.Add(addingDocument);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, $"Error occurred while adding item to the index. que item:[{resource.Value.path}].");
                            }
                            break;
                        case IndexStatus.NotIndexed:
                            try
                            {
                                // A path queued twice before it reaches the index replaces its
                                // earlier document in this batch.
                                var idx = addingList.FindIndex((d) => resource.Value.path == d.Path);
                                if (idx > -1)
                                {
                                    addingList.RemoveAt(idx);
                                }
                                var idxDocument = await getIndexingContent.Invoke(resource.Value.path, resource.Value.etag);
                                if (idxDocument != null)
                                {
                                    addingList.Add(idxDocument);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, $"Error occurred while adding item to the index. que item:[{resource.Value.path}].");
                            }

                            break;
                        // The entry is up to date, so nothing is fetched.
                        case IndexStatus.IndexedCurrent:
                            break;
                    }
                }

                // Removals run before additions. A changed item has its old path in removalList
                // and its new version in addingList, and this order applies the removal first.
                if (removalList.Count > 0 && !cancelToken.IsCancellationRequested)
                {
                    contentIndexer.RemoveFromIndex(logger, indexPath, removalList, cancelToken);
                }
                if (addingList.Count > 0 && !cancelToken.IsCancellationRequested)
                {
                    contentIndexer.AddToIndex(logger, indexPath, addingList, cancelToken);
                }
            }
            catch (ThreadStateException ex)
            {
                logger.LogError(ex, $"Indexer process thread state exception.");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error occurred while processing index que.");
            }
        }
        
    }
}
