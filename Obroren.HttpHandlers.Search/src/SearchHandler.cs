/*
 * Answers a WebDAV SEARCH request by parsing the request body into search parameters, running the
 * implementor's search as the calling user, and writing every result into one multistatus
 * document. RunAsync collects the request data and the scope, then passes the lazy result sequence
 * to GetResultsAsync. GetResultsAsync pulls results while the writer is open. The reply has status
 * 207, and its body format follows the client's Accept type.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.PropFind;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Serilizaition;
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Xml.XPath;

namespace Obroren.HttpHandlers
{
    public class SearchHandler : IDavHandler
    {
        private readonly IDAVImplementor implementor;

        public string HttpMethod => "SEARCH";

        public SearchHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            var acceptType = WebDavHelper.GetAcceptType(context);
            var contentType = WebDavHelper.GetRequestContentType(context);
            var body = await WebDavHelper.GetRequestBodyAsync(context);

            // The lowercased path is used only by free-text queries, where it becomes the scope
            // href; JSON and XML bodies take their scope from their own from element.
            var searchParameters = SearchRequestParser.ParseQuery(context.Request.Path.Value?.ToLower(), body);

            // Null comes from an empty or whitespace-only body, or from JSON that yields no
            // document, and is reported as a 500.
            if (searchParameters == null)
                return new FuncResponse(HttpStatusCode.InternalServerError, "Search failure");

            var searchScope = DavResourcePath.Create(WebDavHelper.GetRelativePath(context)).SelfOrParent();
            var searchResultIterator = implementor.SearchAsync(context.User, searchScope, searchParameters, cancellationToken);

            var ret = await GetResultsAsync(implementor, context.Request.GetPropFindRequest(acceptType, contentType), implementor.MimeLookUp, searchResultIterator,
                cancellationToken);

            return ret;
        }

        private static async Task<FuncResponse> GetResultsAsync(IDAVImplementor implementor,
            IPropFindRequest pfr,
            Func<IDavResourcePath, string> mimeLookup,
            IAsyncEnumerable<IDavResourceInfo> searchResultIterator,
            CancellationToken cancellationToken)
        {
            var headers = new Dictionary<string, string> { { "Ms-Author-Via", "DAV" } };
            var responseContent = string.Empty;

            // The writer is chosen by Accept type, and its ToString after flushing supplies the
            // body, so the whole response is built before it is returned.
            using (var ww = WebWriters.GetWriter(pfr.AcceptType))
            {
                await ww.WriteStartDocumentAsync("/res/propfind.xslt");
                await ww.WriteStartObjectAsync("multistatus", false, "D", "DAV:", true);

                await ww.WriteStartArrayAsync("response");

                // Cancellation is checked before each result is written, so a cancelled request
                // throws and no partial document is returned.
                await foreach (var item in searchResultIterator)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var res = new ResourceSerilizationModel(item, mimeLookup(item.Path));
                    // A null built-in admin role is passed on as an empty string.
                    await Serialization.SerializeAsync(ww, pfr, res, implementor.BuildInAdminRole ?? string.Empty);
                }
                await ww.WriteEndArrayAsync();

                await ww.WriteEndObjectAsync();
                await ww.WriteEndDocumentAsync();
                await ww.FlushAsync();

                responseContent = ww.ToString();
            }

            return new FuncResponse(
                HttpStatusCode.MultiStatus,
                Obroren.WebDAV.Base.Properties.Resources.PropfindResponsePreparedInMultiStatusXml,
                responseContent,
                WebDavHelper.AcceptTypeAsString(pfr.AcceptType),
                headers);
        }
    }
}
