/*
 * Implements the indexing interface for Lucene by passing each call straight to the static
 * LuceneIndexer or LuceneSearcher helpers, adding no state or behaviour of its own.
 */
using System.Collections.Generic;
using System.Threading;

using Obroren.SearchService.Abstractions;

using Microsoft.Extensions.Logging;

namespace Obroren.Indexer.LuceneCore
{
    /// <summary>
    /// <see href="https://lucenenet.apache.org/docs/4.8.0-beta00016/api/Lucene.Net/Lucene.Net.Index.IndexWriter.html"/>
    /// </summary>
    public class LuceneContentIndexer : IContentIndexer
    {
        /// <inheritdoc/>
        void IContentIndexer.AddToIndex(ILogger logger, string indexDirectoryPath, List<IndexingDocument> indexingDocuments, CancellationToken cancelToken)
        {
            LuceneIndexer.AddToIndex(logger, indexDirectoryPath, indexingDocuments, cancelToken);
        }

        /// <inheritdoc/>
        void IContentIndexer.RemoveFromIndex(ILogger logger, string indexDirectoryPath, List<(string, bool)> removalList, CancellationToken cancelToken)
        {
            LuceneIndexer.RemoveFromIndex(logger, indexDirectoryPath, removalList, cancelToken);
        }

        /// <inheritdoc/>
        Dictionary<string, string> IContentIndexer.GetAllItems(ILogger logger, string indexLocation, CancellationToken cancelToken)
        {
            // The logger is not passed on here; only the index folder path and the cancellation
            // token reach LuceneSearcher.GetAllItems.
            return LuceneSearcher.GetAllItems(indexLocation, cancelToken);
        }
    }
}
