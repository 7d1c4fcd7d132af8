using Obroren.Types;

namespace Obroren.StorageCrawler.Abstractions
{
    /// <summary>
    /// Walks the storage under a path and hands every resource found to indexing.
    /// </summary>
    public interface IStorageCrawler
    {
        Task CrawlAsync(ResourcePath path, CancellationToken cancelToken);
    }
}
