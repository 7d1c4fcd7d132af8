/*
 * Walks storage collections in the background and hands every item it finds to the crawler
 * listeners. The constructor seeds the queue with the root's top-level sub-collections that are
 * outside the search exclusion list, then starts one task running ProcessCrawlerQue. That loop
 * takes a path, skips excluded or missing ones, reads the catalog of each collection and calls
 * AddPathToQueue on every listener for each entry, pausing a second between paths. The loop ends
 * when the queue is empty or disposeInProgress is set.
 */
using Obroren.Abstractions;
using Microsoft.Extensions.Logging;
using Obroren.Storage.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Common;

namespace Obroren.Library.Indexing
{
    public class Crawler : IDisposable
    {
        private readonly ILogger _logger;
 

        private readonly CancellationTokenSource indexingCancelToken;

        private readonly List<ICrawlerListener> _listeners;
        private readonly ICrawlerQue _crawlerQue;
        private readonly IStorageService _storage;
        private bool disposeInProgress;

        internal Crawler(ILogger logger, ICrawlerQue crawlerQue, List<ICrawlerListener> listeners, IStorageService storage)
        {
            _logger = logger;
            _listeners = listeners;
            _crawlerQue = crawlerQue;
            _storage = storage;

            // Exclusion here is a case-insensitive prefix match on each root's value; every
            // dequeued path is checked again in ProcessCrawlerQue.
            foreach (var repoRoot in storage.GetSubCollections(new ContainerPath("/")))
            {
                if (!Constants.SpecialFolderNames.SearchExclusionList.Any((p) => repoRoot.Value.StartsWith(p.Value,
                    StringComparison.OrdinalIgnoreCase)))
                {
                    _crawlerQue.Add(repoRoot.Value);
                }   
            }

            indexingCancelToken = new CancellationTokenSource();
            // The token only keeps the task from starting if it is already cancelled; the running
            // loop watches disposeInProgress, not the token.
            Task.Run(() => { CrawlerProcess(indexingCancelToken.Token); }, indexingCancelToken.Token);
        }


        ~Crawler()
        {
            Dispose(false);
        }

        /// <summary>
        /// The flag is set before cancelling because ProcessCrawlerQue checks the flag; the loop
        /// stops after the path in progress, not in the middle of a storage call.
        /// </summary>
        public void Dispose()
        {
            disposeInProgress = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            indexingCancelToken.Cancel();
        }

        void CrawlerProcess(CancellationToken cancelToken)
        {
            try
            {
                ProcessCrawlerQue(cancelToken);
            }
            catch (Exception e)
             {
                 _logger.LogError(e,"Error occurred while processing Crawler Que.");
             }
        }

        void ProcessCrawlerQue(CancellationToken cancelToken)
        {
            // An empty queue ends the loop and with it the task; paths added after that point are
            // not picked up by this loop.
            while (_crawlerQue.Count > 0 && !disposeInProgress)
            {
         
                //handling destroying crawler

                {
                    if (!disposeInProgress)
                    {
                        ContainerPath path = new ContainerPath(_crawlerQue.Dequeue());

                        if (ResourcePathExtensions.IsSubResourceOf(path, Constants.SpecialFolderNames.SearchExclusionList))
                        {
                            // continue skips the logging and the one-second sleep at the end of
                            // the loop body; the continue for a missing path below does the same.
                            continue;
                        }

                        if (!disposeInProgress)
                        {
                            _logger.LogInformation("Scan started:" + path.Value);

                            try
                            {
                                if (!_storage.IsExists(path))
                                    continue;
                                if (path.IsCollectionPath())
                                {
                                    // The trailing '/' is dropped before each catalog key is
                                    // appended, so "/docs/" with a key such as "/a.txt" gives
                                    // "/docs/a.txt". Item1 and Item2 of each value go to the
                                    // listener as its eTag and checksum arguments.
                                    string storageRoot =
                                        path.ToString().TrimEnd('/');

                                    // .Result blocks this background thread until the catalog
                                    // arrives; a failure comes wrapped in an AggregateException,
                                    // is logged below, and the loop moves on to the next path.
                                    foreach (var item in _storage.GetCatalog(path).Result)
                                    {
                                        _listeners.ForEach(i => i.AddPathToQueue(storageRoot + item.Key, item.Value.Item1, item.Value.Item2));
                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e, "Error occurred while Crawling Que. path :["+ path.Value + "]");
                            }

                            _logger.LogInformation("Scan finished.");
                        }
                    }
                }
                //handling destroying crawler
                if (!disposeInProgress)
                {
                    //allocate some time for the index thread to do some work
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
