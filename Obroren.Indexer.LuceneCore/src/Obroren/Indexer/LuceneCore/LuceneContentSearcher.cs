/*
 * Answers searches against a Lucene index folder. Each call checks that the folder exists and
 * holds a committed index, then opens the folder, a SearcherManager and a StandardAnalyzer just
 * for that call. The query work is passed to LuceneSearcher. When there is no index, a path lookup
 * returns null and a search returns an empty list, so callers need not handle a missing index.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Obroren.SearchService.Abstractions;

using Lucene.Net.Analysis.Standard;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

using Microsoft.Extensions.Logging;

namespace Obroren.Indexer.LuceneCore
{
    /// <summary>
    /// <see href="https://lucene.apache.org/core/4_8_0/queryparser/index.html"/>
    /// </summary>
    public class LuceneContentSearcher : IContentSearcher
    {
        /// <inheritdoc/>
        public ISearchResult? SearchByPath(string indexDirectoryPath, string itemPath)
        {
            DirectoryInfo indexLocationDirInfo = new(indexDirectoryPath);
            if (!indexLocationDirInfo.Exists)
            {
                return null;
            }
            // Lucene writes a segments_N file only on commit, so without one there is no readable
            // index; opening a searcher on such a folder would fail rather than return nothing.
            if (!indexLocationDirInfo.EnumerateFiles("segments*").Any()) // no index (a first writer may hold only write.lock).
            {
                return null;
            }

            using FSDirectory luceneIndexDirectory = FSDirectory.Open(indexLocationDirInfo);// lucene index folder. Note "FSDirectory.Open" will open appropriateDirectory implementation based on the underlying operating system.
            using SearcherManager searcherManager = new(luceneIndexDirectory, null);
            using StandardAnalyzer standardAnalyzer = new(LuceneVersion.LUCENE_48);
            // The directory, manager and analyzer are disposed when this method returns, so they
            // exist only for this one lookup.
            return LuceneSearcher.SearchByPath(searcherManager, standardAnalyzer, itemPath);
        }

        /// <inheritdoc/>
        Task<IEnumerable<ISearchResult>> IContentSearcher.SearchAsync(ILogger logger, string indexLocation, SearchParameters searchParams, CancellationToken cancelToken)
        {
            DirectoryInfo luceneIndexLocationDirInfo = new(indexLocation);
            if (!luceneIndexLocationDirInfo.Exists)
            {
                // A missing folder yields an empty result, not an error, so a search can run
                // before anything has been indexed.
                return Task.FromResult< IEnumerable<ISearchResult>>(new List<ISearchResult>());
            }
            if (!luceneIndexLocationDirInfo.EnumerateFiles("segments*").Any()) // no index.
            {
                return Task.FromResult<IEnumerable<ISearchResult>>(new List<ISearchResult>());
            }

            using FSDirectory luceneIndexDirectory = FSDirectory.Open(luceneIndexLocationDirInfo);// lucene index folder. Note "FSDirectory.Open" will open appropriateDirectory implementation based on the underlying operating system.
            using SearcherManager searcherManager = new(luceneIndexDirectory, null);
            using StandardAnalyzer standardAnalyzer = new(LuceneVersion.LUCENE_48);

            // The search runs synchronously on the calling thread.
            IEnumerable<ISearchResult> searchResults = LuceneSearcher.Search(searcherManager, standardAnalyzer, searchParams, cancelToken);
            // The result is wrapped in an already completed Task to meet the async interface.
            return Task.FromResult(searchResults);
        }
    }
}
