/*
 * Runs one background loop that keeps the search index in step with storage, taking work from the
 * shared indexing queue and using the catalog as the record of what has been indexed. Each pass,
 * about once a second, drains the removal queue, may commit, indexes queued items until 50 await
 * commit, and may commit again. AddDocToIndex skips items whose catalog hash still matches,
 * removes changed ones first, then adds the collection or entry with its title, desc and owner
 * properties and metadata. A commit happens at most once per ten seconds and is the only step that
 * writes new hashes into the catalog.
 */
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Obroren.Storage.Abstractions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System.Linq;

namespace Obroren.Library.Indexing
{
    internal class Indexer : IDisposable
    {
        private IndexerConfiguration _indexerConfiguration;

        /// <summary>
        /// Set by the worker just before it exits, on cancellation or on error; read by
        /// WaitIndexQueThread.
        /// </summary>
        private bool _indexQueThreadStopped = false;

        /// <summary>
        /// "path|eTag" strings for items added to the index since the last commit; WriteHashFiles
        /// moves them into the catalog, and their count caps ProcessIndexQue at 50.
        /// </summary>
        private Queue<string> _uncommittedFileList = new Queue<string>();
        private DateTime _lastCommittedTime;

        /// <summary>
        /// Counts removal-queue entries dequeued since the last commit, including ones whose
        /// removal was skipped during disposal.
        /// </summary>
        private int _unCommitedDeleteCount = 0;

        private Catalog _catalog;
        private CancellationTokenSource indexingCancelToken;
        private IIndexingQue _indexingQue;
        private readonly Func<EntryPath, string> _getContent;
        private IStorageService _storage;
        private IGetMetaDataCollectionOperation _getMetaDataCollectionOperation;
        private IGetResourceOperation _getResourceOperation;
        private ISearchIndexer _searchIndexer;

        #region "Init and clean up"

        internal Indexer(ISearchIndexer searchIndexer, IndexerConfiguration indexerConfiguration, Catalog catalog,
            IIndexingQue indexingQue, IStorageService storage,
            IGetMetaDataCollectionOperation getMetaDataCollectionOperation, IGetResourceOperation getResourceOperation, Func<EntryPath, string> getContent)
        {
            // Starting the timestamp here means the first commit can come no sooner than ten
            // seconds after construction.
            _lastCommittedTime = DateTime.Now;

            _catalog = catalog;
            _indexingQue = indexingQue;
            _storage = storage;
            _getMetaDataCollectionOperation = getMetaDataCollectionOperation;
            _getResourceOperation = getResourceOperation;
            _getContent = getContent;

            _searchIndexer = searchIndexer;
            _indexerConfiguration = indexerConfiguration;

            indexingCancelToken = new CancellationTokenSource();
            Task.Run(() => { IndexerProcess(indexingCancelToken.Token); }, indexingCancelToken.Token);
        }

        /// <summary>
        /// Set by any Dispose call; the loops check it between steps so work stops early, and
        /// CommitIndexIfRequired then skips CommitChanges and WriteHashFiles.
        /// </summary>
        private bool disposingCurrently;

        ~Indexer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path also sets the flag and cancels, but does not wait for the worker.
        /// </summary>
        void Dispose(bool disposing)
        {
            disposingCurrently = true;

            indexingCancelToken.Cancel();

            if (disposing)
            {
                WaitIndexQueThread();
            }
        }


        /// <summary>
        /// Waits at most 10 × 10 ms, about 100 ms. The worker checks the token only at the top of
        /// each pass, after a one-second sleep, so this can return before _indexQueThreadStopped is
        /// set.
        /// </summary>
        void WaitIndexQueThread()
        {
            for (int i = 0; !_indexQueThreadStopped && i < 10; i++)
                Thread.Sleep(10);
        }

        #endregion


        #region "Processing indexer thread"
        void SetIndexingPrincipal()
        {
        }

        /// <summary>
        /// Any exception ends the loop for good with no restart; _indexQueThreadStopped is set
        /// either way so disposal does not wait on a dead thread.
        /// </summary>
        void IndexerProcess(CancellationToken cancelToken)
        {
            try
            {
                _indexerConfiguration.Logger.LogInformation("Indexer process has been successfully started..");

                while (true)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        _indexerConfiguration.Logger.LogInformation("Indexer process has been successfully ended.");
                        _indexQueThreadStopped = true;
                        break;
                    }

                    // Removals run before additions in each pass, and each batch is followed by a
                    // commit check.
                    ProcessRemovalQue();

                    CommitIndexIfRequired();

                    ProcessIndexQue();

                    CommitIndexIfRequired();

                    Thread.Sleep(1000);
                }

            }
            catch (ThreadStateException e)
            {
                _indexerConfiguration.Logger.LogError(e, "Indexer process thread state exception.");
                _indexQueThreadStopped = true;
            }
            catch (Exception e)
            {
                _indexerConfiguration.Logger.LogError(e, "Error occurred while processing index que.");
                _indexQueThreadStopped = true;
            }
        }
        void ProcessIndexQue()
        {
            // The 50-item cap clears only when a commit empties _uncommittedFileList, which needs
            // more than ten seconds since the last commit; with 200 new items queued, roughly 50
            // are indexed per ten-second window.
            while (_indexingQue.IndexQueCount > 0
                   && _uncommittedFileList.Count < 50 && !disposingCurrently)
            {
                //handling destroying indexer

                {
                    if (!disposingCurrently)
                    {
                        //get a path from queue
                        var item = _indexingQue.DequeItemFromIndexQue();

                        //handling destroying indexer

                        {
                            if (!disposingCurrently)
                            {
                                // Only the path and eTag reach AddDocToIndex; the checksum in the
                                // tuple's third element is not passed on.
                                AddDocToIndex(item.Item1, item.Item2);
                            }
                        }

                    }
                }
                //handling destroying indexer

                {
                    if (!disposingCurrently)
                    {
                        //allocate some time for the index thread to do some work
                        Thread.Sleep(10);
                    }
                }
            }
        }
        void ProcessRemovalQue()
        {
            {
                if (_indexingQue.RemovalQueCount > 0)
                {
                    while (_indexingQue.RemovalQueCount > 0 && !disposingCurrently)
                    {
                        //handling destroying indexer

                        {
                            string fileToRemove = _indexingQue.DequeRemovalQue();

                            // Null entries are dequeued but neither removed nor counted.
                            if (fileToRemove != null)
                            {
                                //handling destroying indexer

                                {
                                    if (!disposingCurrently)
                                    {
                                        RemoveFromIndex(fileToRemove);
                                    }
                                }

                                _unCommitedDeleteCount++;

                                // Past 100 uncommitted deletes a commit is attempted, but
                                // CommitIndexIfRequired still waits for its ten-second interval,
                                // so this does not force an immediate commit.
                                if (_unCommitedDeleteCount > 100)
                                {
                                    CommitIndexIfRequired();
                                }

                                //handling destroying indexer

                                {
                                    if (!disposingCurrently)
                                    {
                                        _indexerConfiguration.Logger.LogInformation("removed :" + fileToRemove);
                                    }
                                }
                                //handling destroying indexer

                                {
                                    if (!disposingCurrently)
                                    {
                                        //allocate some time for the index thread to do some work
                                        Thread.Sleep(10);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        void CommitIndexIfRequired()
        {
            {
                // With nothing pending there is no commit and no sleep; otherwise a commit runs
                // only once more than ten seconds have passed since the last one.
                if (_uncommittedFileList.Count > 0 || _unCommitedDeleteCount > 0)
                {
                    if ((DateTime.Now - _lastCommittedTime).TotalSeconds > 10)
                    {
                        //handling destroying indexer

                        {
                            if (!disposingCurrently)
                            {
                                _searchIndexer.CommitChanges();
                            }
                        }

                        // The delete counter and the timestamp are reset even when disposal
                        // skipped the commit and the catalog write.
                        _unCommitedDeleteCount = 0;

                        //handling destroying indexer

                        {
                            if (!disposingCurrently)
                            {
                                WriteHashFiles();
                            }
                        }

                        _lastCommittedTime = DateTime.Now;
                    }
                    //handling destroying indexer

                    {
                        if (!disposingCurrently)
                        {
                            //allocate some time for the index thread to do some work
                            Thread.Sleep(10);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each entry is split on '|'; the first piece is the path and the second the eTag. A bad
        /// entry is logged and dropped, and the loop goes on with the rest.
        /// </summary>
        void WriteHashFiles()
        {
            while (_uncommittedFileList.Count > 0)
            {
                string[] temp = (_uncommittedFileList.Dequeue()).Split("|".ToCharArray());
                try
                {
                    _catalog.AddToCatalog(temp[0], temp[1]);
                }
                catch (Exception e)
                {
                    _indexerConfiguration.Logger.LogError(e, "Error occurred while writing hash files. Path:[" + temp[0] + "]");
                }
            }
        }

        #endregion


        #region "Removing documents"

        void RemoveFromIndex(string itemPath)
        {
            //Remove from index
            {
                try
                {
                    _searchIndexer.RemoveFromIndex(itemPath);
                }
                catch (Exception e)
                {
                    _indexerConfiguration.Logger.LogError(e, "Error occured while removing item from Index");
                }
            }

            // Paths ending in '/' are collections, so their catalog descendants are removed too.
            // The catalog entry goes even when removal from the index failed.
            _catalog.RemoveFromCatalog(itemPath, itemPath.EndsWith("/"));
        }

        #endregion

        #region "Adding documents to the index"
        void AddDocToIndex(string path, string eTag)
        {
            try
            {
                // Empty paths and the root are never indexed.
                if (string.IsNullOrEmpty(path))
                    return;

                if (path == "/")
                    return;

                ResourcePath resourcePath = ResourcePath.Create(path);

                if (ResourcePathExtensions.IsSubResourceOf(resourcePath, Constants.SpecialFolderNames.SearchExclusionList))
                {
                    return;
                }

                Catalog.ItemStatus itemStatus = _catalog.GetItemStatus(resourcePath.Value, eTag);

                // Unchanged items return without a log line or a catalog update.
                if (itemStatus == Catalog.ItemStatus.IndexedCurrent)
                    return;

                // For a changed item the old document and its catalog entry are removed first; the
                // new hash is recorded only at the next commit, so if the add below fails or
                // returns early the item stays out of both until it is queued again.
                if (itemStatus == Catalog.ItemStatus.IndexedChanged)
                {
                    //process remove flow 
                    RemoveFromIndex(resourcePath.Value);
                }

                if (resourcePath.IsCollectionPath())
                {
                    IContainer storageResource = _getResourceOperation.Run(new ContainerPath(resourcePath.Value));

                    // No resource means nothing is indexed and nothing is added to
                    // _uncommittedFileList.
                    if (storageResource == null)
                        return;

                    string title = _storage.GetPropertyValue(resourcePath, "title");
                    string desc = _storage.GetPropertyValue(resourcePath, "desc");
                    string owner = _storage.GetPropertyValue(resourcePath, "owner");

                    Dictionary<string, Dictionary<string, object>> metaData =
                        _getMetaDataCollectionOperation.Run(resourcePath);

                    // Collections are indexed with empty content; entries below get their content
                    // from _getContent.
                    _searchIndexer.AddToIndex((storageResource.Path, storageResource.CreationDate,
                        storageResource.LastWriteDate, title, desc, owner, 0), metaData, String.Empty, eTag);
                }
                else
                {
                    IEntry storageResource = _getResourceOperation.Run(new EntryPath(resourcePath.Value));


                    if (storageResource == null)
                        return;

                    string content = _getContent.Invoke(storageResource.Path);

                    string title = _storage.GetPropertyValue(resourcePath, "title");
                    string desc = _storage.GetPropertyValue(resourcePath, "desc");
                    string owner = _storage.GetPropertyValue(resourcePath, "owner");

                    Dictionary<string, Dictionary<string, object>> metaData =
                        _getMetaDataCollectionOperation.Run(resourcePath);

                    _searchIndexer.AddToIndex((storageResource.Path, storageResource.CreationDate,
                            storageResource.LastWriteDate, title, desc, owner, 0), metaData, content,
                        eTag);
                }

                // Recorded as path|eTag so WriteHashFiles can store the hash in the catalog on
                // commit.
                _uncommittedFileList.Enqueue(resourcePath + "|" + eTag);
                if (itemStatus == Catalog.ItemStatus.IndexedChanged)
                {
                    _indexerConfiguration.Logger.LogInformation("re-indexed :" + resourcePath);
                }
                else
                {
                    _indexerConfiguration.Logger.LogInformation("indexed :" + resourcePath);
                }
            }
            catch (ObrorenException de)
            {
                // NotFound and Forbidden mean the item has gone or cannot be read: it is dropped
                // without logging and without being recorded.
                if (de.HttpStatusCode == HttpStatusCode.NotFound || de.HttpStatusCode == HttpStatusCode.Forbidden)
                {
                    return;
                }

                _indexerConfiguration.Logger.LogError(de,
                    "Error occurred while adding item to the index. que item:[" + path + "].");
            }
            catch (Exception e)
            {

                _indexerConfiguration.Logger.LogError(e, "Error occurred while adding item to the index. que item:[" + path + "].");
            }
        }

        #endregion


    }

}
