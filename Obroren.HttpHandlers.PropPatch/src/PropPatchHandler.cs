/*
 * Serves the PROPPATCH method. It resolves the target resource, parses the body, and builds one
 * multistatus document whose single response element holds the propstat entries written by
 * ProcessPropPatch. A missing resource yields a bare 404. A DAVException from parsing or from the
 * implementor yields the response built by FuncResponse.FromException. Otherwise the result is
 * 207, carrying the serialized document and an Ms-Author-Via header.
 */
using Microsoft.AspNetCore.Http;

using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.ResponseWriters;
using System.Net;
using Obroren.WebDAV.Base.Properties;

namespace Obroren.HttpHandlers
{
    public class PropPatchHandler : IDavHandler
    {
        private readonly IDAVImplementor implementor;

        public string HttpMethod => "PROPPATCH";

        public PropPatchHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {
                // veskere odpovedi pojdou do multistatusu.
                EnumAcceptType acceptType = WebDavHelper.GetAcceptType(context);
                DavResourcePath resourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
                string requestBody = await WebDavHelper.GetRequestBodyAsync(context);

                // The body has already been read at this point, but it is parsed only when the
                // resource exists.
                ExistResult existResult = await implementor.ResourceExistsAsync(resourcePath);
                if (existResult == ExistResult.NotExists)
                {
                    return new FuncResponse(HttpStatusCode.NotFound, "", "", "");
                }

                // A collection addressed without its trailing slash becomes a collection path, so
                // the href in the response ends with a slash and the win32fileattributes handling
                // skips it as a collection.
                if (!resourcePath.IsCollectionPath && existResult == ExistResult.CollectionWithoutEndingSlash)
                {
                    resourcePath = new DavCollectionPath(resourcePath.Value + "/");
                }

                // vse potrebne pro zapis odpovedi mame..
                PropPatchRequest ppreq = new PropPatchRequest(acceptType, resourcePath, requestBody);

                // vzhledem k tomu, ze proppath ma specialni nalady, zkopcitim zde..
                Dictionary<string, string> headers = new Dictionary<string, string>() { { "Ms-Author-Via", "DAV" } };

                // status je pak zapsan primo v multistatus dokumentu..
                using IWebWriter ww = WebWriters.GetWriter(ppreq.AcceptType);
                await ww.WriteStartDocumentAsync("/res/proppatch.xslt");
                // !!! vse ostatni jde pak do multistatusu...
                await ww.WriteStartObjectAsync("multistatus", isContainer: false, prefix: "D", xmlns: "DAV:", addXmlns: true);
                await ww.WriteStartArrayAsync("response");
                await ww.WriteStartObjectAsync("response", isContainer: true);
                await ww.WriteElementStringAsync("href", ppreq.ResourcePath.Value);
                await ww.WriteStartArrayAsync("propstat");
                // ProcessPropPatch writes its entries between this array's start and end; the end
                // calls below must close the starts above in reverse order.
                await ProcessPropPatch.ResponseAsync(implementor, context.User, ppreq, ww);
                await ww.WriteEndArrayAsync(); // propstat
                await ww.WriteEndObjectAsync(); // response
                await ww.WriteEndArrayAsync(); // response
                await ww.WriteEndObjectAsync(); // multistatus
                await ww.WriteEndDocumentAsync();

                // The overall status is 207 whenever this point is reached; per-property outcomes
                // live only in the propstat entries.
                return new FuncResponse(
                    HttpStatusCode.MultiStatus,
                    Resources.MultiStatusResponse,
                    ww.ToString(),
                    WebDavHelper.AcceptTypeAsString(ppreq.AcceptType),
                    headers);
            }
            catch (DAVException ex)
            {
                return FuncResponse.FromException(ex);
            }
        }
    }
}
