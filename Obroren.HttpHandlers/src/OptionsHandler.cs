/*
 * Answers an OPTIONS request with a 200 response that has no body and carries only capability
 * headers: the WebDAV compliance classes, the allowed and public method lists, and a server name.
 * Each of the last three values comes from the implementor when it supplies one and from the
 * built-in constant when it returns null, so a host can narrow what is advertised without changing
 * this handler.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Serilizaition;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.HttpHandlers
{
    public class OptionsHandler : IDavHandler
    {
        private const string ServerName = "OBROREN WEBDAV SERVER";
        /// <summary>
        /// Sent only when the implementor's AllowHeader is null, as a single comma-separated header
        /// value.
        /// </summary>
        private const string AllowHeader = "OPTIONS,GET,HEAD,DELETE,POST,PUT,COPY,MOVE,PROPFIND,PROPPATCH,MKCOL,LOCK,UNLOCK,VERSION-CONTROL,CHECKOUT,CHECKIN,REPORT,SEARCH";
        private const string PublicHeader = "OPTIONS,GET,HEAD,DELETE,POST,PUT,COPY,MOVE,PROPFIND,PROPPATCH,MKCOL,LOCK,UNLOCK,VERSION-CONTROL,CHECKOUT,CHECKIN,REPORT,SEARCH";
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "OPTIONS";

        public OptionsHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {

                var headers = new Dictionary<string, string>
                {
                    { "Ms-Author-Via", "DAV" },
                    { "DAV", "1,2" },
                    { "Public", implementor.PublicHeader ?? PublicHeader },
                    { "Allow", implementor.AllowHeader ?? AllowHeader },
                    { "SERVER", implementor.ServerName ?? ServerName }
                };
                return Task.FromResult((IFuncResponse)new FuncResponse(HttpStatusCode.OK, "", "", "", headers));
            }
            catch (Exception e)
            {
                // A failure while reading the implementor's values comes back as a faulted task,
                // so the caller of RunAsync sees the exception instead of an error response.
                return Task.FromException<IFuncResponse>(e);
            }
        }
    }
}
