namespace Obroren.WebDAV.Abstractions;

using System.Net;

/// <summary>
/// The outcome of an IDavHandler run: body bytes, content type, extra headers, status code and
/// message.
/// </summary>
public interface IFuncResponse
{
    byte[] Content { get; }
    string ContentType { get; }
    Dictionary<string, string> Headers { get; }
    HttpStatusCode HttpStatusCode { get; }
    string Message { get; }
}
