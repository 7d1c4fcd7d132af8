/*
 * Exposes a Lucene index kept in a file-system folder through ISearchIndexer, sending writes to an
 * internal Indexer and reads to a LuceneSearcher that share one directory and one
 * StandardAnalyzer. The constructor commits once right after the writer is created, so the
 * directory holds a committed index before the searcher is built over it. All members are
 * implemented explicitly, so callers reach them only through ISearchIndexer or IDisposable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Common;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Directory = Lucene.Net.Store.Directory;


namespace Obroren.Indexer.LuceneCore
{
    public class LuceneSearchIndexer : ISearchIndexer, IDisposable
    {
        private readonly Directory _luceneIndexDirectory;
        private readonly Indexer _indexer;
        private readonly LuceneSearcher _searcher;
        private readonly Analyzer _analyzer;

        public LuceneSearchIndexer(string indexDirectory, IMimeTypes mimeTypes)
        {
            _luceneIndexDirectory = FSDirectory.Open(new DirectoryInfo(indexDirectory));
            _analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            _indexer = new Indexer(_luceneIndexDirectory, _analyzer, mimeTypes);
            _indexer.CommitChanges();
            _searcher = new LuceneSearcher(_luceneIndexDirectory, _analyzer);
        }

        void ISearchIndexer.AddToIndex((ResourcePath ResourcePath, DateTime CreationTime, DateTime ModificationTime, string Title, string Desc, string Owner, long ContentSize) resource, Dictionary<string, Dictionary<string, object>> metaDataCollection, string content, string eTag)
        {
            _indexer.AddToIndex(resource, metaDataCollection, content, eTag);
        }

        void ISearchIndexer.CommitChanges()
        {
            _indexer.CommitChanges();
        }

        void ISearchIndexer.RemoveFromIndex(string itemPath)
        {
            _indexer.RemoveFromIndex(itemPath);
        }

        Dictionary<string, string> ISearchIndexer.GetAllItems()
        {
            // Blocks the caller until the searcher's task completes.
            return _searcher.GetAllItems().Result;
        }

        IEnumerable<ISearchResult> ISearchIndexer.Search(SearchParameters searchParams)
        {
            return _searcher.Search(searchParams);
        }

        Task<IEnumerable<ISearchResult>> ISearchIndexer.SearchAsync(SearchParameters searchParams)
        {
            // Runs the synchronous search on a thread-pool thread; the search itself is not
            // asynchronous.
            return Task.Run(() => _searcher.Search(searchParams));
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeat calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ((object)_searcher as IDisposable)?.Dispose();
                    // The searcher is disposed only if it implements IDisposable; the indexer then
                    // closes the writer and the shared analyzer, and the directory goes last since
                    // both use it.
                    _indexer?.Dispose();
                    _analyzer?.Dispose();
                    _luceneIndexDirectory?.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// No finalizer is declared, so resources are released only through this call.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
