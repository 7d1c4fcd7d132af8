/*
 * Holds the directory helper that both the indexer and the searcher read their index path from.
 */
namespace Obroren.Library.Indexing
{
    public class IndexerConfiguration
    { 
        private readonly DcDirectoryHelper _indexDir;
        public IndexerConfiguration(DcDirectoryHelper indexDir)
        {
            _indexDir = indexDir;
        }

        public DcDirectoryHelper IndexDir => _indexDir;

        
    }
}
