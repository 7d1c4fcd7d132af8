/*
 * Writes WebDAV responses as tab-indented XML through an async-enabled XmlWriter, into an internal
 * memory buffer or a caller's TextWriter. Objects become elements and values become element text,
 * in the "DAV:" namespace unless another is given. Array calls write no markup, so array items
 * come out as sibling elements and partOfArray has no effect. A namespace prefix is declared only
 * when defineNameSpace is set; otherwise XmlWriter resolves the namespace itself. Disposal leaves
 * the memory buffer open, so ToString still has output to read afterwards.
 */
using Obroren.HelperLibrary;

using System.Text;
using System.Xml;

namespace Obroren.WebDAV.ResponseWriters;

public class XMLWebWriter : IWebWriter
{
    /// <summary>
    /// Null when writing to a caller's TextWriter, in which case ToString returns an empty string.
    /// </summary>
    private readonly MemoryStream? _memStream;
    private readonly XmlWriter _xmlw;
    /// <summary>
    /// Default namespace for every element written without an explicit namespace.
    /// </summary>
    private const string DAV_NS = "DAV:";

    internal XMLWebWriter()
    {
        _memStream = new MemoryStream();

        // UTF8Encoding(false) writes no byte-order mark, so the buffer starts directly with the
        // XML declaration; Async must be true or XmlWriter rejects the *Async calls.
        _xmlw = XmlWriter.Create(_memStream, new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            Indent = true,
            IndentChars = "\t",
            Async = true
        });
    }

    internal XMLWebWriter(TextWriter textWriter)
    {
        // Over a TextWriter, XmlWriter takes the encoding from that writer, so the Encoding
        // setting here does not decide the output encoding.
        _xmlw = XmlWriter.Create(textWriter, new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            Indent = true,
            IndentChars = "\t",
            Async = true
        });
    }

    #region Dispose
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Flushing first makes sure all pending output reaches the buffer or TextWriter; with
            // default settings XmlWriter does not close its output, so the buffer stays readable.
            _xmlw.FlushAsync().GetAwaiter().GetResult();
            _xmlw.Dispose();
            if (_memStream is not null)
            {
                _memStream.Flush();
            }
        }
    }
    #endregion

    public override string ToString()
    {
        if (_memStream is not null)
        {
            ((IWebWriter)this).FlushAsync();
            // Rewinds so the whole buffer is read from the first byte.
            _memStream.Position = 0;
            return StringOperations.MemoryStreamtoString (_memStream);
        }

        return string.Empty;
    }

    /// <summary>
    /// stylesheetUri must not be null; an empty string skips the instruction, while "a.xsl" adds
    /// &lt;?xml-stylesheet type='text/xsl' href='a.xsl'?&gt;, with the URI inserted unescaped.
    /// </summary>
    async Task IWebWriter.WriteStartDocumentAsync(string stylesheetUri)
    {
        await _xmlw.WriteStartDocumentAsync();
        if (stylesheetUri.Length > 0)
        {
            await _xmlw.WriteProcessingInstructionAsync
                ("xml-stylesheet", "type='text/xsl' href='" + stylesheetUri + "'");
        }
    }

    Task IWebWriter.WriteEndDocumentAsync() => _xmlw.WriteEndDocumentAsync();

    Task IWebWriter.WriteStringAsync(string s) => _xmlw.WriteStringAsync(s);

    Task IWebWriter.WriteElementStringAsync(string elementName, string value)
    {
        // A null prefix lets XmlWriter reuse a prefix already declared for DAV: or declare it as
        // the default namespace; a null value becomes empty element text.
        return _xmlw.WriteElementStringAsync(null, elementName, DAV_NS, value ?? string.Empty);
    }

    Task IWebWriter.WriteElementStringAsync(string elementName, string value, string? ns)
    {
        return _xmlw.WriteElementStringAsync(null, elementName, string.IsNullOrEmpty(ns) ? DAV_NS : ns, value ?? string.Empty);
    }

    Task IWebWriter.WriteElementStringAsync(string elementName, bool value, string? ns)
    {
        // Booleans are written in lowercase as "true" or "false", unlike .NET's "True" and
        // "False".
        return _xmlw.WriteElementStringAsync(null, elementName, string.IsNullOrEmpty(ns) ? DAV_NS : ns, value ? "true" : "false");
    }

    Task IWebWriter.WriteElementStringAsync(string elementName, bool value)
    {
        return _xmlw.WriteElementStringAsync(null, elementName, DAV_NS, value ? "true" : "false");
    }

    /// <summary>
    /// partOfArray is passed along but has no effect in XML.
    /// </summary>
    Task IWebWriter.WriteStartObjectAsync(string elementName, bool partOfArray)
    {
        return ((IWebWriter)this).WriteStartObjectAsync(elementName, partOfArray, null, null, false);
    }

    async Task IWebWriter.WriteStartObjectAsync(string elementName, bool partOfArray, string? prefix, string? ns, bool defineNameSpace)
    {
        // A missing namespace means DAV: with prefix D, replacing any prefix the caller passed.
        if (string.IsNullOrEmpty(ns))
        {
            ns = DAV_NS;
            prefix = "D";
        }

        //For lightweight elements like href for every item, set prefix 'D' only once in the multi-status element 
        if (defineNameSpace)
        {
            // Writes an explicit xmlns declaration for the prefix: ("multistatus", false, null,
            // null, true) gives <D:multistatus xmlns:D="DAV:">, which later elements can reuse.
            await _xmlw.WriteStartElementAsync(prefix, elementName, ns);
            await _xmlw.WriteAttributeStringAsync("xmlns", prefix ?? "D", null, ns);
        }
        else
        {
            // With no prefix, XmlWriter looks up one in scope for the namespace and, if none
            // exists, declares the namespace as the default on this element.
            await _xmlw.WriteStartElementAsync(null, elementName, ns);
        }
    }

    Task IWebWriter.WriteObjectWithValueAsync(string elementName, bool partOfArray, string value)
    {
        return ((IWebWriter)this).WriteObjectWithValueAsync(elementName, partOfArray, value, null, null, false);
    }

    /// <summary>
    /// Writes a whole element with text in one call, using the same prefix and namespace rules as
    /// opening an object.
    /// </summary>
    async Task IWebWriter.WriteObjectWithValueAsync(string elementName, bool partOfArray, string value, string? prefix, string? ns, bool defineNameSpace)
    {
        await ((IWebWriter)this).WriteStartObjectAsync(elementName, partOfArray, prefix, ns, defineNameSpace);
        // Text is escaped by XmlWriter, so markup characters in the value stay literal.
        await _xmlw.WriteStringAsync(value);
        await _xmlw.WriteEndElementAsync();
    }

    /// <summary>
    /// Closes the most recently opened element, so start and end calls must nest correctly.
    /// </summary>
    Task IWebWriter.WriteEndObjectAsync() => _xmlw.WriteEndElementAsync();

    // This method does nothing in this implementation.
    Task IWebWriter.WriteStartArrayAsync(string elementName) => Task.CompletedTask;

    // This method does nothing in this implementation.
    Task IWebWriter.WriteEndArrayAsync() => Task.CompletedTask;

    Task IWebWriter.FlushAsync() => _xmlw.FlushAsync();

}
