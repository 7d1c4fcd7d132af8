using System.Net;
using Obroren.Types;

namespace Obroren.Common;

/// <summary>
/// An error with the HTTP status to answer, an optional application code and the resource it concerns.
/// </summary>
public class ObrorenException : Exception
{
    public ObrorenException(HttpStatusCode httpStatusCode, string message) : base(message ?? string.Empty)
    {
        HttpStatusCode = httpStatusCode;
    }

    public ObrorenException(HttpStatusCode httpStatusCode, AppErrorCode appErrorCode, string message) : this(httpStatusCode, message)
    {
        AppErrorCode = appErrorCode;
    }

    public ObrorenException(HttpStatusCode httpStatusCode, string message, ResourcePath resourcePath) : this(httpStatusCode, message)
    {
        ResourcePath = resourcePath;
    }

    public HttpStatusCode HttpStatusCode { get; }
    public AppErrorCode AppErrorCode { get; }
    public ResourcePath? ResourcePath { get; init; }
}
