/*
 * Handles VERSION-CONTROL by asking the implementor to turn on versioning for the file at the
 * request path for the current user, and answers 200. Any exception from the implementor becomes a
 * response through FromException.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.HelperLibrary;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.WebDAV.ResponseWriters;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using StringValues = Microsoft.Extensions.Primitives.StringValues;

namespace Obroren.HttpHandlers
{
    public class VersionControlHandler : IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "VERSION-CONTROL";


        public VersionControlHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {
                // set res vers on the file and return 200
                DavEntryPath itemPath = new DavEntryPath(WebDavHelper.GetRelativePath(context));

                await implementor.EnableVersionControlAsync(context.User, itemPath);
                return new FuncResponse(HttpStatusCode.OK, Resources.VersionControlEnabledAutomatically);
            }
            catch (Exception e)
            {
                return FuncResponse.FromException(e);
            }
        }
    }
}
