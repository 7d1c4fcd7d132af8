/*
 * Runs searches against the search indexer and checks each hit against storage as the caller
 * enumerates it. Hits whose resource no longer exists go to the removal queue, entries whose
 * indexed eTag differs from storage go back for indexing, and both are left out of the results.
 * The checks run lazily, one per enumerated hit, through the shared indexing queue cast to
 * ICrawlerListener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Obroren.Abstractions;
using Obroren.Base.Interfaces;
using Obroren.Common;
using LanguageExt.Common;
using Obroren.Storage.Abstractions;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.Indexing
{
    internal class Searcher : IDisposable
    {
        private IndexerConfiguration _indexerConfiguration;
        private readonly IIndexingQue _indexQue;
        readonly IResourceExistsOperation _resourceExistsOperation;
        readonly IGetResourceOperation _getResourceOperation;
        private ISearchIndexer _searchIndexer;
        private readonly IStorageService storage;

        #region "Init and clean up"
        internal Searcher(IStorageService storage, ISearchIndexer searchIndexer, IndexerConfiguration indexerConfiguration, IIndexingQue indexQue, IResourceExistsOperation resourceExistsOperation, IGetResourceOperation getResourceOperation)
        {
            this.storage = storage;
            _searchIndexer = searchIndexer;

            _indexQue = indexQue;
            _indexerConfiguration = indexerConfiguration;
            _resourceExistsOperation = resourceExistsOperation;
            _getResourceOperation = getResourceOperation;
        }

        ~Searcher()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Once disposed, the indexer and configuration references are null, so Search can no
        /// longer be used.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                _searchIndexer = null;
            }

            _indexerConfiguration = null;
        }

        #endregion

        #region "Searching helper methods"

        /// <summary>
        /// Failures raised by the indexer's Search call become a failed Result here; errors while
        /// checking hits come later, as failed items inside the sequence.
        /// </summary>
        internal Result<IEnumerable<Result<ResourcePath>>> Search(SearchParameters searchParams)
        {
            try
            {
                IEnumerable<ISearchResult> searchResults = _searchIndexer.Search(searchParams);

                return new Result<IEnumerable<Result<ResourcePath>>>(SearchResultIteror(searchResults));
            }
            catch (Exception e)
            {
                string errorMessage = "Error occurred while searching a term. Error :" + e.Message;
                _indexerConfiguration.Logger.LogError(errorMessage);
                return new Result<IEnumerable<Result<ResourcePath>>>(e);
            }
        }

        /// <summary>
        /// Each surviving hit is yielded as a successful Result and each failed check as a failed
        /// one, so one bad hit does not stop the rest. The result is yielded after the try because
        /// C# forbids yield return inside a try that has a catch. Exceptions from enumerating
        /// searchResults itself are outside the try and reach the caller.
        /// </summary>
        private IEnumerable<Result<ResourcePath>> SearchResultIteror(IEnumerable<ISearchResult> searchResults)
        {
            foreach (var searchResult in searchResults)
            {
                Result<ResourcePath> result;
                try
                {
                    if (!_resourceExistsOperation.Run(searchResult.Path))
                    {
                        ((ICrawlerListener)_indexQue).AddPathToRemovalQueue(searchResult.Path.Value);
                        continue;
                    }


                    // Collections are yielded without an eTag check; only entries are compared.
                    if (!searchResult.Path.IsCollectionPath())
                    {
                        IEntry storageResource = GetResource(new EntryPath(searchResult.Path.Value));

                        // A null resource, as GetResource returns on Forbidden, drops the hit
                        // without queuing anything.
                        if (storageResource == null)
                            continue;

                        var (eTag, checkSum) = storage.GetETagAndCheckSum(storageResource.Path);

                        // If the index holds eTag "A" and storage now reports "B", the path is
                        // queued with "B" and its checksum and the hit is withheld.
                        if (searchResult.ETag != eTag)
                        {
                            ((ICrawlerListener)_indexQue).AddPathToQueue(searchResult.Path.Value, eTag, checkSum);
                            continue;
                        }

                    }

                    result = new Result<ResourcePath>(searchResult.Path);
                }
                catch (Exception e)
                {
                    string errorMessage = "Error occurred while searching a term. Error :" + e.Message;
                    _indexerConfiguration.Logger.LogError(e, errorMessage);
                    result = new Result<ResourcePath>(e);
                }

                yield return result;
            }
        }

        IEntry GetResource(EntryPath entryPath)
        {
            try
            {
                return _getResourceOperation.Run(entryPath);
            }
            catch (ObrorenException e)
            {
                // Forbidden becomes null so the hit is skipped instead of being yielded as a
                // failure.
                if (e.HttpStatusCode == HttpStatusCode.Forbidden)
                {
                    return null;
                }

                // Other ObrorenExceptions are thrown again with the same status code and message.
                // The original stack trace and inner exception are not carried over.
                throw new ObrorenException(e.HttpStatusCode, e.Message);
            }
        }

        #endregion
    }


}
