/*
 * Contract for starting an indexing run asynchronously, with cancellation.
 */
namespace Obroren.SearchService.Abstractions
{
    public interface IIndexingService
    {
        Task ExecuteIndexerAsync(CancellationToken cancelToken);
    }
}
