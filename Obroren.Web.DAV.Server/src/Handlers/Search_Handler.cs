/*
 * Runs a WebDAV SEARCH: it parses the request body into search parameters, runs the backend
 * search, and writes every match as a PROPFIND-style multistatus response. Each match is looked up
 * again as a collection or an entry, based on its path shape, and then serialized with the shared
 * PROPFIND serializer. Matches that fail, and lookups that fail, are left out of the response
 * without error, so the result lists only resources that resolve. A failed search as a whole
 * becomes an error response through FuncResponse.FromException.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Web.DAV.Server.Handlers.PropFind;
using Obroren.Web.DAV.Server.ResponseWriters;

using LanguageExt.Common;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class Search_Handler : IDavHandler
    {
        public string HttpMethod => "SEARCH";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                EnumAcceptType acceptType = WebDavHelper.GetAcceptType(context);
                ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));
                string requestBody = WebDavHelper.GetRequestBody(context);
                SearchParameters sp = SearchRequestParser.ParseQuery(resourcePath.Value, requestBody);

                // Depth is fixed at infinite descendants for every search; this request only
                // configures how each found resource is serialized.
                IPropFindRequest pfr = new PropFindRequest(resourcePath, acceptType, DepthType.InfiniteDescendents, string.Empty);

                string rootName = resourcePath.GetRoot().Value.ToLowerInvariant();
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];

                Result<System.Collections.Generic.IEnumerable<Result<ResourcePath>>> searchResults = services.SearchOperation.Run(currentUser, sp);
                // The search returns a Result, so a failure arrives as a value handled by the
                // second branch rather than as a thrown exception.
                return searchResults.Match(results =>
                {
                    return GetResults(pfr, currentUser, services, mimeLookup, results);
                },
                ex =>
                {
                    return FuncResponse.FromException(ex);
                });

            }
            catch (ObrorenException de)
            {
                return FuncResponse.FromException(de);
            }
        }

        private static FuncResponse GetResults(IPropFindRequest pfr, UserInfo currentUser, IDCServices services, Func<ResourcePath, string> mimeLookup, IEnumerable<Result<ResourcePath>> results)
        {
            Dictionary<string, string> customHeaders = new Dictionary<string, string> { { "Ms-Author-Via", "DAV" } };

            string strResult = string.Empty;
            using (var ww = WebWriters.GetWriter(pfr.AcceptType))
            {
                ww.WriteStartDocument("/res/propfind.xslt");
                ww.WriteStartObject("multistatus", false, "D", "DAV:", true);
                ww.WriteStartArray("response");

                foreach(Result<ResourcePath> result in results)
                {
                    // A failed item becomes null and is skipped below, so one bad match does not
                    // stop the others from being written.
                    ResourcePath rp = result.Match(r => r, ex => null);
                    if(rp != null)
                    {
                        // The path shape decides the lookup: a collection path is resolved as a
                        // container and any other path as an entry.
                        if (rp.IsCollectionPath())
                        {
                            var res = services.GetResourceOperation.GetResource(currentUser, new ContainerPath(rp.Value));
                            res.Match(collection =>
                            {
                                Serialization.Serialize(currentUser, ww, pfr, DavResource.Create(collection), services, mimeLookup);
                            },
                            exception =>
                            {
                            });
                        }
                        else
                        {
                            var res = services.GetResourceOperation.GetResource(currentUser, new EntryPath(rp.Value));
                            res.Match(entry =>
                            {
                                Serialization.Serialize(currentUser, ww, pfr, DavResource.Create(entry), services, mimeLookup);
                            },
                            exception =>
                            {
                            });
                        }
                    }
                }

                // The array, object and document are closed in the reverse order they were opened,
                // then flushed before the text is read.
                ww.WriteEndArray();
                ww.WriteEndObject();
                ww.WriteEndDocument();
                ww.Flush();
                strResult = ww.ToString();
            }

            return new FuncResponse(HttpStatusCode.MultiStatus, Resources.PropfindResponsePreparedInMultiStatusXml, strResult, WebDavHelper.AcceptTypeAsString(pfr.AcceptType), customHeaders);
        }
    }
}
