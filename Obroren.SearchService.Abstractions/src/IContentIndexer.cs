/*
 * Contract for maintaining a search index stored under a directory path: read all indexed items as
 * a string map, add documents, and remove paths flagged as directories or files.
 */
using Microsoft.Extensions.Logging;

namespace Obroren.SearchService.Abstractions;

public interface IContentIndexer
{
    Dictionary<string, string> GetAllItems(ILogger logger, string indexLocation, CancellationToken cancelToken);
    void AddToIndex(ILogger logger, string indexDirectoryPath, List<IndexingDocument> indexingDocuments, CancellationToken cancelToken);
    void RemoveFromIndex(ILogger logger, string indexDirectoryPath, List<(string ItemPath, bool IsDirectory)> removalList, CancellationToken cancelToken);
}
