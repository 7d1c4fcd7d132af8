/*
 * Walks storage from paths taken off CrawlerQueue and puts the resource info of each item reached
 * on the "indexing" action queue. ExecuteAsync dequeues one path at a time under a lock on the
 * shared queue and returns once the queue is empty. CrawlAsync recurses depth first into
 * collections and skips excluded paths together with everything below them. Cancellation throws at
 * the next item visited.
 */
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.PlugIns;
using Obroren.Storage.Abstractions;
using Obroren.StorageCrawler.Abstractions;
using Obroren.Types;

namespace Obroren.Library.StorageCrawler
{
    /// <summary>
    /// Background job: takes the paths queued in CrawlerQueue (dapi/Indexing/Rescan, moves), walks the
    /// storage under each one and puts every resource found on the "indexing" action queue.
    /// </summary>
    public class Crawler : IStorageCrawler, IBackgroundService
    {
        private const string IndexingQueue = "indexing";
        private readonly IStorageService _storage;
        private readonly CrawlerQueue _crawlerQueue;
        private readonly ActionQueue _actionQueue;
        private readonly SearchExclusion _searchExclusion;
        private readonly ILogger<IStorageCrawler> _logger;

        public Crawler(IStorageService storage, CrawlerQueue crawlerQueue, ActionQueue actionQueue, SearchExclusion searchExclusion, ILogger<IStorageCrawler> logger)
        {
            _storage = storage;
            _crawlerQueue = crawlerQueue;
            _actionQueue = actionQueue;
            _searchExclusion = searchExclusion;
            _logger = logger;
        }

        void IBackgroundService.SettingsChanged(Dictionary<string, object> keyValues)
        {
        }

        async Task IBackgroundService.ExecuteAsync(CancellationToken cancelToken)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                string? queued;
                // The queue is filled from request threads.
                lock (_crawlerQueue.CrawlerQue)
                {
                    // An empty queue ends this run rather than waiting for more paths.
                    if (!_crawlerQueue.CrawlerQue.TryDequeue(out queued))
                        return;
                }
                if (string.IsNullOrEmpty(queued))
                    continue;

                _logger.LogInformation("Scan started:" + queued);
                try
                {
                    // A failure or cancellation in one crawl is logged and the loop goes on; after
                    // cancellation the while condition then ends the run.
                    await CrawlAsync(ResourcePath.Create(queued), cancelToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Error occurred while Crawling Que. path :[" + queued + "]");
                }
                _logger.LogInformation("Scan finished.");
            }
        }

        public async Task CrawlAsync(ResourcePath path, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            // Excluded paths are neither enqueued nor descended into.
            if (_searchExclusion.IsExcluded(path))
                return;

            var resourceInfo = await _storage.GetResourceInfoAsync(path);
            // If the info can't be read, a non-root path is abandoned with its subtree, but the
            // root is still walked into.
            if (resourceInfo.IsSuccess)
                _actionQueue.EnqueueToService(IndexingQueue, resourceInfo.ValueOrThrow());
            else if (!path.IsRoot)
                return;

            if (!path.IsCollectionPath)
                return;

            // Children are crawled one after another, each through the same exclusion and
            // cancellation checks.
            foreach (var subItem in await _storage.GetSubItemsAsync(new ContainerPath(path.Value)))
            {
                await CrawlAsync(subItem, cancelToken);
            }
        }
    }
}
