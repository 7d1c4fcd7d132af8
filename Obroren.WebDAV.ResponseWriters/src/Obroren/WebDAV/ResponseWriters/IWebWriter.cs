/*
 * Declares one format-neutral contract for writing a response document as nested objects, arrays
 * and named values, implemented by the JSON and XML writers below. Callers open the document, nest
 * matching start and end calls, then read or flush the output. The prefix, namespace and
 * defineNameSpace arguments take effect only in the XML writer.
 */
namespace Obroren.WebDAV.ResponseWriters;

public interface IWebWriter : IDisposable
{
    Task WriteStartDocumentAsync(string stylesheetUri);
    Task WriteEndDocumentAsync();

    Task WriteStartObjectAsync(string elementName, bool partOfArray, string? prefix, string? ns, bool defineNameSpace);
    Task WriteStartObjectAsync(string elementName, bool partOfArray);
    Task WriteEndObjectAsync();

    Task WriteObjectWithValueAsync(string elementName, bool partOfArray, string value, string? prefix, string? ns, bool defineNameSpace);
    Task WriteObjectWithValueAsync(string elementName, bool partOfArray, string value);

    Task WriteStringAsync(string value);
    Task WriteElementStringAsync(string elementName, string value, string? ns);
    Task WriteElementStringAsync(string elementName, string value);
    Task WriteElementStringAsync(string elementName, bool value, string? ns);
    Task WriteElementStringAsync(string elementName, bool value);

    Task WriteStartArrayAsync(string elementName);
    Task WriteEndArrayAsync();

    /// <summary>
    /// For the writers below, this returns the buffered output only when they were built without a
    /// TextWriter, and an empty string otherwise.
    /// </summary>
    string ToString();

    Task FlushAsync();
}
