/*
 * Carries an HTTP status code and an optional AppErrorCode along with the message; both are set
 * once in a constructor and exposed read-only.
 */
namespace Obroren.PrincipalService.Abstractions;

using System.Net;
using Obroren.Common;

public class PrincipalServiceException : Exception
{
    private readonly AppErrorCode _appErrorCode;
    private readonly HttpStatusCode _statusCode;

    /// <summary>
    /// Without a code, AppErrorCode stays NoSubStatus (0). A null message becomes an empty string.
    /// </summary>
    public PrincipalServiceException(HttpStatusCode httpStatusCode, string message) : base(message??string.Empty)
    {
        _statusCode = httpStatusCode;
    }

    /// <summary>
    /// Use this overload when callers need an AppErrorCode beyond the HTTP status.
    /// </summary>
    public PrincipalServiceException(HttpStatusCode httpStatusCode, AppErrorCode appErrorCode, string message) : base(message??string.Empty)
    {
        _statusCode = httpStatusCode;
        _appErrorCode = appErrorCode;
    }

    /// <summary>
    /// These getters only return the readonly fields.
    /// </summary>
    public HttpStatusCode HttpStatusCode => _statusCode;
    public AppErrorCode AppErrorCode => _appErrorCode;
}
