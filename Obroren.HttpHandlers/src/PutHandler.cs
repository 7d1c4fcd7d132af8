/*
 * Handles PUT by copying the request body into a fresh temp file, storing that file at the request
 * path through the inherited StoreResourceAsync, and deleting the temp file afterwards. Paths
 * ending in a separator are refused with 412 before anything is written. Nothing here catches
 * exceptions, so failures in the copy or the store reach the caller of RunAsync.
 */
using Obroren.WebDAV.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.HelperLibrary;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.WebDAV.ResponseWriters;
using System.Security.Claims;
using System;
using System.IO;

namespace Obroren.HttpHandlers
{
    public class PutHandler : UploadBase, IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "PUT";

        public PutHandler(IDAVImplementor implementor)
            : base(implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            var resourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));

            if (resourcePath.IsCollectionPath)
            {
                // The reason phrase on the response feature is set as well as the message, so the
                // explanation also appears in the status line.
                context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = Resources.PathsCannotBeEndedWithSlashOrDirSeperator;
                return new FuncResponse(HttpStatusCode.PreconditionFailed, Resources.PathsCannotBeEndedWithSlashOrDirSeperator, "{\"success\": false, \"error\": \"" + Resources.PathsCannotBeEndedWithSlashOrDirSeperator + "\"}", "text/plain");
            }

            string tempFilePath = StringOperations.SetEnding(implementor.GetTempFileLocation(), Path.DirectorySeparatorChar) + Guid.NewGuid().ToString();

            using (FileStream fileStream = new FileStream(tempFilePath, FileMode.Append))
            {
                await context.Request.Body.CopyToAsync(fileStream, cancellationToken);
            }

            // Whether an existing file may be replaced follows the If-None-Match check, and the
            // description and version comment are read from the request for the same store call.
            bool overWrite = WebDavHelper.GetIfNonMatchParamMissing(context);
            string description = WebDavHelper.GetDescription(context);
            string versionComment = WebDavHelper.GetComment(context);

            IFuncResponse funcResponse = await StoreResourceAsync(context, context.User, new DavEntryPath(resourcePath.Value), tempFilePath, overWrite, description, versionComment);

            try
            {
                // Cleanup is best effort: an IOException is ignored so that the store result still
                // reaches the client.
                File.Delete(tempFilePath);
            }
            catch (IOException)
            {
            }

            return funcResponse;
        }
    }
}
