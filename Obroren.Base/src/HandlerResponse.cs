/*
 * Carries a handler's outcome as an HTTP status code, a message and an optional exception. The
 * Create overloads fill in the fields, and the one taking an ObrorenException copies that
 * exception's status and message.
 */
using System;
using System.Net;

using Obroren.Common;

namespace Obroren.Base
{
  public struct HandlerResponse
  {
    public HttpStatusCode HttpStatusCode;
    public string         Message;
    public Exception      AppExceptionn;
    public string         ContentType;

    /// <summary>
    /// None of the three overloads sets ContentType, so it stays null.
    /// </summary>
    public static HandlerResponse Create(HttpStatusCode httpStatusCode)
    {
      return new HandlerResponse()
      {
        HttpStatusCode = httpStatusCode,
        Message = string.Empty,
        AppExceptionn = null
      };
    }

    public static HandlerResponse Create(HttpStatusCode httpStatusCode, string message)
    {
      return new HandlerResponse()
      {
        HttpStatusCode = httpStatusCode,
        Message = message,
        AppExceptionn = null
      };
    }

    public static HandlerResponse Create(ObrorenException ex)
    {
      return new HandlerResponse()
      {
        HttpStatusCode = ex.HttpStatusCode,
        Message = ex.Message,
        AppExceptionn = ex
      };
    }
  }
}
