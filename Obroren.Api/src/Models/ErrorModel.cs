/*
 * Body of an error response: HTTP status and application error code, each with its text, a message
 * and string data.
 */
using System.Net;
using Obroren.Common;

namespace Obroren.API.Models
{
    public class ErrorModel
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public string HttpStatus { get; set; }
        public AppErrorCode AppErrorCode { get; set; }
        public string AppErrorStatus { get; set; }
        public string Message { get; set; }
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }
}
