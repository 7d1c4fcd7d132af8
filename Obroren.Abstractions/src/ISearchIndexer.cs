/*
 * Search index contract: add a resource with its metadata and text content, remove one by path,
 * commit changes, and query synchronously or asynchronously; GetAllItems returns a
 * string-to-string map.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Types;

namespace Obroren.Abstractions
{
    public interface ISearchIndexer
    {
         Dictionary<string, string> GetAllItems();
        
        IEnumerable<ISearchResult> Search(SearchParameters searchParams);

        Task<IEnumerable<ISearchResult>> SearchAsync(SearchParameters searchParams);

        void AddToIndex((ResourcePath Path, DateTime CreationDateTime, DateTime LastWriteDateTime, string? Type, string? CheckSum, string? ETag, long ContentLength) resource, Dictionary<string, Dictionary<string, Object>> metaDataCollection, string content, string eTag);

        void RemoveFromIndex(string itemPath);

        void CommitChanges();
    }
}
