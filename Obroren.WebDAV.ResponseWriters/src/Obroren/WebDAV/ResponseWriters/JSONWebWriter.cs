/*
 * Writes response data as indented JSON through Newtonsoft's JsonTextWriter, either into an
 * internal UTF-8 memory buffer that ToString reads back or into a caller's TextWriter. Element
 * names become property names except for items inside an array, which are written as bare objects
 * or values. Overloads taking a prefix or namespace drop them and forward to the short forms. The
 * document start and end map to one outer JSON object. Disposal closes the buffer, so ToString has
 * to be called before Dispose.
 */
using Obroren.HelperLibrary;

using Newtonsoft.Json;

namespace Obroren.WebDAV.ResponseWriters;

public class JSONWebWriter : IWebWriter
{
    /// <summary>
    /// Null when writing to a caller's TextWriter; ToString uses this to decide whether there is
    /// output to read back.
    /// </summary>
    private readonly MemoryStream? _memStream;
    private readonly JsonTextWriter _jw;

    internal JSONWebWriter()
    {
        _memStream = new MemoryStream();
        var s = new StreamWriter(_memStream, System.Text.Encoding.UTF8);

        var jw = new JsonTextWriter(s)
        {
            Formatting = Formatting.Indented,
            AutoCompleteOnClose = true
        };
        _jw = jw;
    }

    internal JSONWebWriter(TextWriter textWriter)
    {
        // Disposal closes this writer, and with Newtonsoft's default CloseOutput that also closes
        // the caller's TextWriter.
        _jw = new JsonTextWriter(textWriter)
        {
            Formatting = Formatting.Indented
        };
    }

    public override string ToString()
    {
        if (_memStream is not null)
        {
            ((IWebWriter)this).FlushAsync().GetAwaiter().GetResult();
            _memStream.Position = 0;

            return StringOperations.MemoryStreamtoString (_memStream);
        }
            
        return string.Empty;
    }

    /// <summary>
    /// JSON has no stylesheet instruction, so the URI is ignored and the document is one root
    /// object.
    /// </summary>
    Task IWebWriter.WriteStartDocumentAsync(string stylesheetUri) => _jw.WriteStartObjectAsync();

    Task IWebWriter.WriteEndDocumentAsync() => _jw.WriteEndObjectAsync();

    Task IWebWriter.WriteStartObjectAsync(string elementName, bool partOfArray, string? prefix, string? ns, bool defineNameSpace)
    {
        return ((IWebWriter)this).WriteStartObjectAsync(elementName, partOfArray);
    }

    /// <summary>
    /// Array members in JSON are unnamed, so the property name is written only outside an array:
    /// ("prop", false) gives "prop": { while ("prop", true) gives just {.
    /// </summary>
    async Task IWebWriter.WriteStartObjectAsync(string elementName, bool partOfArray)
    {
        if (!partOfArray)
        {
            await _jw.WritePropertyNameAsync(elementName);
        }
        await _jw.WriteStartObjectAsync();
    }

    Task IWebWriter.WriteEndObjectAsync() => _jw.WriteEndObjectAsync();

    Task IWebWriter.WriteObjectWithValueAsync(string elementName, bool partOfArray, string value, string? prefix, string? ns, bool defineNameSpace)
    {
        return ((IWebWriter)this).WriteObjectWithValueAsync(elementName, partOfArray, value);
    }

    /// <summary>
    /// Same naming rule as for objects, applied to a single string value.
    /// </summary>
    async Task IWebWriter.WriteObjectWithValueAsync(string elementName, bool partOfArray, string value)
    {
        if (!partOfArray)
        {
            await _jw.WritePropertyNameAsync(elementName);
        }
        await _jw.WriteValueAsync(value);
    }

    Task IWebWriter.WriteElementStringAsync(string elementName, string value, string? ns)
    {
        return ((IWebWriter)this).WriteElementStringAsync(elementName, value);
    }

    async Task IWebWriter.WriteElementStringAsync(string elementName, string value)
    {
        await _jw.WritePropertyNameAsync(elementName);
        // A null value is written as an empty string rather than as JSON null.
        await _jw.WriteValueAsync(value ?? string.Empty);
    }

    Task IWebWriter.WriteElementStringAsync(string elementName, bool value, string? ns)
    {
        return ((IWebWriter)this).WriteElementStringAsync(elementName, value);
    }

    async Task IWebWriter.WriteElementStringAsync(string elementName, bool value)
    {
        await _jw.WritePropertyNameAsync(elementName);
        await _jw.WriteValueAsync(value);
    }

    /// <summary>
    /// Writes a bare value with no name, so it only fits where the JSON writer expects a value,
    /// such as inside an array or after a property name.
    /// </summary>
    Task IWebWriter.WriteStringAsync(string s) => _jw.WriteValueAsync(s);

    async Task IWebWriter.WriteStartArrayAsync(string elementName)
    {
        // Arrays always get a property name, so they must be opened inside an object, not directly
        // inside another array.
        await _jw.WritePropertyNameAsync(elementName);
        await _jw.WriteStartArrayAsync();
    }

    Task IWebWriter.WriteEndArrayAsync() => _jw.WriteEndArrayAsync();

    async Task IWebWriter.FlushAsync() => await _jw.FlushAsync();

    #region IDisposable Support
    /// <summary>
    /// Guards against closing the writer and buffer a second time on repeated Dispose calls.
    /// </summary>
    private bool disposedValue = false;

    protected virtual async Task DisposeAsync(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                if (_jw is not null)
                {
                    // Closing the writer first completes any open containers and pushes its text
                    // out before the buffer is released.
                    await _jw.CloseAsync();
                }

                if (_memStream is not null)
                {
                    await _memStream.FlushAsync();
                    await _memStream.DisposeAsync();
                }
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Blocks on the asynchronous cleanup so Dispose can stay synchronous.
        DisposeAsync(true).GetAwaiter().GetResult();
        GC.SuppressFinalize(this);
    }
    #endregion
}
