namespace Obroren.SearchService.Abstractions;

/// <summary>
///     A class that represents a document to be indexed.
/// </summary>
public class IndexingDocument
{
    /// <summary>
    ///     Initialize an instance with supplied parameters.
    /// </summary>
    /// <param name="path">The reletive file path (uri)</param>
    /// <param name="creationDate">The creation date.</param>
    /// <param name="lastWriteDate">The last date the file was modified.</param>
    /// <param name="title">The title of the document.</param>
    /// <param name="description">The optional description of the document.</param>
    /// <param name="owner">The owner of the file.</param>
    /// <param name="contentLength">The size of the document content.</param>
    /// <param name="metaDataCollection">The metadata collection associated with the document.</param>
    /// <param name="content">The text content for indexing.</param>
    /// <param name="MimeType">The file MIME type.</param>
    /// <param name="eTag">The ETag value of the document.</param>
    public IndexingDocument(string path, DateTime creationDate, DateTime lastWriteDate, string title, string description, string owner, long contentLength, Dictionary<string, Dictionary<string, object>> metaDataCollection, string content, string MimeType, string eTag)
    {
        Path = path;
        CreationDate = creationDate;
        LastWriteDate = lastWriteDate;
        Title = title;
        Description = description;
        Owner = owner;
        ContentLength = contentLength;
        // The reference is stored, not copied. Changes the caller makes to the dictionary later
        // are visible through this document.
        MetaDataCollection = metaDataCollection;
        Content = content;
        // The parameter has the same name as the property, so "this." is needed. Without it the
        // parameter would be assigned to itself and MimeType would stay null.
        this.MimeType = MimeType;
        ETag = eTag;
    }

    /// <summary>
    ///     Gets the Uri associated with the document.
    /// </summary>
    public string Path { get; }

    /// <summary>
    ///     Gets the value of the creationdate element.
    /// </summary>
    public DateTime CreationDate { get; }

    /// <summary>
    ///     Gets the value of the getlastmodified element.
    /// </summary>
    public DateTime LastWriteDate { get; }

    /// <summary>
    ///     Gets the value of the displayname element. This represents the title of the document.
    /// </summary>
    public string Title { get; }

    /// <summary>
    ///     Gets the value of the description element.
    /// </summary>
    public string Description { get; }

    /// <summary>
    ///     Gets the value of the owner element.
    /// </summary>
    public string Owner { get; }


    /// <summary>
    ///     Gets the value of the getcontentlength element.
    /// </summary>
    public long ContentLength { get; }

    /// <summary>
    /// The metadata collection associated with the document. The value is two levels of
    /// dictionaries, each keyed by string.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> MetaDataCollection { get; }
    /// <summary>
    /// The text content for indexing. It is kept apart from ContentLength, which is supplied
    /// separately and not computed from this text.
    /// </summary>
    public string Content { get; }
    /// <summary>
    /// The file MIME type, as given by the caller; it can be obtained with
    /// ResourcePathHelper.GetMimeType.
    /// </summary>
    public string MimeType { get; }

    /// <summary>
    ///     Gets the ETag of the document.
    /// </summary>
    public string ETag { get; }
}
