/*
 * Holds one search hit's full path and etag as values that cannot change, storing null inputs as
 * empty strings.
 */
namespace Obroren.Indexer.LuceneCore
{
    using Obroren.SearchService.Abstractions;

    public class SearchResult : ISearchResult
    {
        public SearchResult(string path, string eTag)
        {
            this.Path = path ?? string.Empty;
            this.ETag = eTag ?? string.Empty;
        }

        public string Path { get; }

        public string ETag { get; }
    }
}
