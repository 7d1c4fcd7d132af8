/*
 * Answers WebDAV PROPFIND requests by building a 207 Multi-Status body from the data an
 * IDAVImplementor supplies. RunAsync resolves the request path, parses the body into a
 * PropFindRequest, fetches the target's info and gathers its requested properties through
 * ResourceSerilizationModelPreparer. For a collection at Depth 1 or 1,noroot, the children come
 * from an async sequence and are written into the response body as they arrive. Every other case
 * renders the whole document into memory and returns it inside a FuncResponse. Both writers frame
 * their entries with the same start and end section helpers, which must stay paired.
 */
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Serilizaition;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

namespace Obroren.HttpHandlers
{
    public class PropFindHandler : IDavHandler
    {
        /// <summary>
        /// Used for every resource lookup and property fetch, and for the MIME lookup and
        /// admin-role settings; it is set once in the constructor.
        /// </summary>
        private readonly IDAVImplementor implementor;

        public string HttpMethod => "PROPFIND";

        public PropFindHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        /// <summary>
        /// Children are listed only for Depth 1 (and 1,noroot); they are streamed. Other depths
        /// answer the requested resource alone from memory.
        /// </summary>
        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {
                IDavResourcePath resourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
                // A folder addressed without its trailing slash is answered as the folder.
                if (!resourcePath.IsCollectionPath && await implementor.ResourceExistsAsync(context.User, resourcePath) == ExistResult.Container)
                {
                    // Example: "docs", found to be a container, becomes the collection path
                    // "docs/", so the collection check and the child listing below apply to it.
                    resourcePath = new DavCollectionPath(resourcePath.Value + "/");
                }

                IPropFindRequest pfr;
                try
                {
                    // A null path base becomes an empty string. The constructor wraps any
                    // body-parsing error, and the catch below turns it into 400 Bad Request
                    // carrying that message.
                    pfr = new PropFindRequest(context.Request.PathBase.Value ?? string.Empty, resourcePath, WebDavHelper.GetRequestContentType(context),
                        WebDavHelper.GetAcceptType(context), WebDavHelper.GetRequestDepth(context), await WebDavHelper.GetRequestBodyAsync(context));
                }
                catch (Exception ex)
                {
                    return new FuncResponse(HttpStatusCode.BadRequest, ex.Message, string.Empty, string.Empty);
                }

                var infoResult = await implementor.GetResourceInfoAsync(context.User, resourcePath);
                if (!infoResult.IsSuccess)
                {
                    return FuncResponse.FromException(infoResult.Error);
                }

                // A missing built-in admin role becomes an empty string before it is passed to
                // serialization.
                var adminRoleURI = implementor.BuildInAdminRole ?? string.Empty;
                // The requested resource's properties are gathered before the depth is checked,
                // because both output paths may write it.
                var resource = await ResourceSerilizationModelPreparer.GetResourcePropsAsync(implementor, context.User, pfr, infoResult.ValueOrThrow(), implementor.MimeLookUp);
                // Streaming needs both a collection path and depth 1 or 1,noroot. Depth 0 and the
                // infinity depths go to the in-memory path.
                if (resourcePath.IsCollectionPath && (pfr.Depth == DepthType.ResourceChildren || pfr.Depth == DepthType.ResourceChildrenNoRoot))
                {
                    // The sequence is lazy: children are enumerated only while the streaming
                    // writer walks it. The cancellation token is passed to this call alone.
                    var children = implementor.GetSubResourceInfosAsync(context.User, new DavCollectionPath(resourcePath.Value), cancellationToken);
                    return await PropFindStreamingResponseAsync(context, context.User, implementor, implementor.MimeLookUp, pfr, resource, children, adminRoleURI);
                }

                // No children are passed, so between the start and end sections there is at most
                // the requested resource, and nothing at all for the noroot depths.
                return await PropFindResponseAsync(pfr, resource, new List<ResourceSerilizationModel>(), adminRoleURI);
            }
            catch (Exception ex)
            {
                // Any other failure, including exceptions thrown by the implementor, is turned
                // into a response by FromException.
                return FuncResponse.FromException(ex);
            }
        }

        private static async Task<FuncResponse> PropFindStreamingResponseAsync(HttpContext httpContext, ClaimsPrincipal currentUser, IDAVImplementor implementor, System.Func<IDavResourcePath, string> mimeLookup, IPropFindRequest pfr, ResourceSerilizationModel requestedResource, IAsyncEnumerable<IDavResourceInfo> subResourceInfoIterator, string adminRoleURI)
        {
            // Status and content type are set before any body byte is written, because ASP.NET
            // Core sends the headers once the body starts.
            httpContext.Response.StatusCode = (int)HttpStatusCode.MultiStatus;
            httpContext.Response.ContentType = WebDavHelper.AcceptTypeAsString(pfr.AcceptType);

            // UTF8Encoding(false) keeps a byte-order mark out of the streamed body.
            var stream = new StreamWriter(httpContext.Response.Body, encoding: new UTF8Encoding(false));
            await using (stream.ConfigureAwait(false))
            {
                using (var ww = WebWriters.GetWriter(stream, pfr.AcceptType))
                {
                    await WritePropfindResposeStartSectionAsync(ww);

                    // The requested resource itself is written unless the depth is one of the
                    // noroot depths. Children are written either way.
                    if (pfr.Depth != DepthType.ResourceChildrenNoRoot && pfr.Depth != DepthType.InfinityNoRoot)
                    {
                        await Serialization.SerializeAsync(ww, pfr, requestedResource, adminRoleURI);
                    }

                    if (subResourceInfoIterator != null)
                    {
                        // Each child's properties are fetched and serialized one at a time. Memory
                        // therefore holds one child's model at a time, however many children the
                        // folder has.
                        await foreach (var ri in subResourceInfoIterator)
                        {
                            var rm = await ResourceSerilizationModelPreparer.GetResourcePropsAsync(implementor, currentUser, pfr, ri, mimeLookup);
                            await Serialization.SerializeAsync(ww, pfr, rm, adminRoleURI);
                        }
                    }

                    // Closes the array, object and document opened by the start section; without
                    // it the multistatus body would be left unterminated.
                    await WritePropfindResposeEndSectionAsync(ww);
                    await ww.FlushAsync();
                }

                await stream.FlushAsync().ConfigureAwait(false);
            }

            // The body has already gone straight to the response, so null is returned in place of
            // a FuncResponse.
            return null;
        }

        /// <summary>
        /// Renders the whole multistatus document into a string and returns it as a 207
        /// FuncResponse, with the content type taken from the accept type.
        /// </summary>
        private static async Task<FuncResponse> PropFindResponseAsync(IPropFindRequest pfr, ResourceSerilizationModel r, List<ResourceSerilizationModel> subItems, string adminRoleURI)
        {
            string responseString = string.Empty;

            using (var memStream = new MemoryStream())
            {
                // The parameterless UTF8Encoding emits no byte-order mark, so the decoded string
                // begins with the document itself.
                using (TextWriter tw = new StreamWriter(memStream, new UTF8Encoding()))
                {
                    using (var ww = WebWriters.GetWriter(tw, pfr.AcceptType))
                    {
                        await WritePropfindResposeStartSectionAsync(ww);

                        if (pfr.Depth != DepthType.ResourceChildrenNoRoot && pfr.Depth != DepthType.InfinityNoRoot)
                        {
                            await Serialization.SerializeAsync(ww, pfr, r, adminRoleURI);
                        }

                        foreach (var sr in subItems)
                        {
                            await Serialization.SerializeAsync(ww, pfr, sr, adminRoleURI);
                        }

                        await WritePropfindResposeEndSectionAsync(ww);
                        await ww.FlushAsync();

                        memStream.Position = 0;
                        // The buffer is read after the writer's flush; ToArray copies the whole
                        // stream regardless of its position.
                        responseString = Encoding.UTF8.GetString(memStream.ToArray());
                    }
                }
            }

            FuncResponse response = new FuncResponse(HttpStatusCode.MultiStatus, "", responseString, WebDavHelper.AcceptTypeAsString(pfr.AcceptType));
            return response;
        }

        // Both methods are not time-consuming and async overhead should not be an issue

        private static async Task WritePropfindResposeStartSectionAsync(IWebWriter ww)
        {
            // Writes a stylesheet reference, then the multistatus root under prefix "D" in the
            // "DAV:" namespace, then the array that holds one entry per resource.
            await ww.WriteStartDocumentAsync("/res/propfind.xslt");
            await ww.WriteStartObjectAsync("multistatus", false, "D", "DAV:", true);

            await ww.WriteStartArrayAsync("response");
        }

        private static async Task WritePropfindResposeEndSectionAsync(IWebWriter ww)
        {
            // Closes in the reverse order of the start section: the response array, the
            // multistatus object, then the document.
            await ww.WriteEndArrayAsync();
            await ww.WriteEndObjectAsync();
            await ww.WriteEndDocumentAsync();
        }
    }
}
