using System;
using System.Net;

namespace Obroren.WebDAV.Abstractions;

/// <summary>
///     Represents a DAV error with an HTTP status code and a sub status code
/// </summary>
public class DAVException : Exception
{
    /// <summary>
    ///     Gets the fault code associated with this <see cref="DAVException" /> instance.
    /// </summary>
    /// <value>The fault code associated with this <see cref="DAVException" /> instance.</value>
    public HttpStatusCode HttpStatusCode => _httpStatusCode;

    /// <summary>
    /// Stays 0 when the two-argument constructor is used.
    /// </summary>
    public int SubStatusCode => _subStatusCode;

    private readonly HttpStatusCode _httpStatusCode= HttpStatusCode.OK;
    private readonly int _subStatusCode;

    /// <summary>
    ///     Initializes a new instance of the <see cref="DAVException" /> class.
    /// </summary>
    /// <param name="httpStatusCode">Http status code</param>
    /// <param name="message">The message.</param>
    public DAVException(HttpStatusCode httpStatusCode, string message)
        : base(message ?? string.Empty)
    {
        _httpStatusCode = httpStatusCode;
    }

    public DAVException(HttpStatusCode httpStatusCode, int subStatusCode, string message) : base(message ?? string.Empty)
    {
        _httpStatusCode = httpStatusCode;
        _subStatusCode = subStatusCode;
    }

    /// <summary>
    /// Keeps the cause as InnerException alongside both status codes.
    /// </summary>
    public DAVException(HttpStatusCode httpStatusCode, int subStatusCode, string message, Exception innerException) : base(message ?? string.Empty, innerException)
    {
        _httpStatusCode = httpStatusCode;
        _subStatusCode = subStatusCode;
    }
}
