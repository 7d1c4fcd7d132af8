using System;
namespace Obroren.Library.Indexing
{
    /// <summary>
    /// Fields the searcher will search by.
    /// </summary>
    public interface IFieldSearcher
    {
        /// <summary>
        /// Name of the field.
        /// </summary>
        string FieldName { get; set; }

        /// <summary>
        /// Property in the search criteria that contains the value for the field.
        /// </summary>
        string PropertyName { get; set; }
    }

    /// <summary>
    /// Identifications of fields the indexer will use to index the document.
    /// </summary>
    public static class SearchFields
    {
        /// <summary>
        /// Type of the resource.
        /// </summary>
        public const string ResourceType = "resourcetype";

        /// <summary>
        /// Flag if resource is read only.
        /// </summary>
        public const string IsReadOnly = "isreadonly";

        /// <summary>
        /// Flag if resource is hidden.
        /// </summary>
        public const string IsHidden = "ishidden";

        /// <summary>
        /// Display name.
        /// </summary>
        public const string DisplayName = "displayname";

        /// <summary>
        /// Content type of the content.
        /// </summary>
        public const string GetContentType = "getcontenttype";

        /// <summary>
        /// Content length.
        /// </summary>
        public const string GetContentLength = "getcontentlength";

        /// <summary>
        /// Date of creation.
        /// </summary>
        public const string CreationDate = "creationdate";

        /// <summary>
        /// Date of modification.
        /// </summary>
        public const string GetLastModified = "getlastmodified";

        /// <summary>
        /// Description of the resource
        /// </summary>
        public const string Description = "description";

        /// <summary>
        /// The user who created the resource.
        /// </summary>
        public const string Owner = "owner";
    }
}
