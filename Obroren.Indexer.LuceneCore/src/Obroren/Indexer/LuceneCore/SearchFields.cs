/*
 * Lists the lowercase property names that QueryBuilder compares, ignoring case, against each where
 * element's property name to choose a query helper; names not listed are matched only through the
 * meta. prefix or the empty-name full-text case.
 */
namespace Obroren.Indexer.LuceneCore
{
    /// <summary>
    /// Lucene search fields - read-only properties from protocol.
    /// </summary>
    internal static class SearchFields
    {
        public const string ResourceType = "resourcetype";
        public const string IsReadOnly = "isreadonly";
        public const string IsHidden = "ishidden";
        public const string DisplayName = "displayname";
        public const string GetContentType = "getcontenttype";
        public const string GetContentLength = "getcontentlength";
        public const string CreationDate = "creationdate";
        public const string GetLastModified = "getlastmodified";
        public const string Description = "description";
        public const string Owner = "owner";
    }
}
