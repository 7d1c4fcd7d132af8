/*
 * Answers a REPORT request on a single file with a 207 multistatus body describing its versions.
 * RunAsync reads and parses the XML body to find the report type, loads the version list from the
 * implementor, and writes the result with a writer chosen by the client's Accept type. Only a
 * version-tree root element causes version data to be written; any other well-formed report still
 * gets a 207 with no version data.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Obroren.HelperLibrary;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Serilizaition;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers
{
    public class ReportHandler : IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "REPORT";


        public ReportHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {

            try
            {
                EnumAcceptType acceptType = WebDavHelper.GetAcceptType(context);
                DavResourcePath requestPath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));

                // Reports on collections are refused with 412 before the body is read.
                if (requestPath.IsCollectionPath)
                {
                    return new FuncResponse(HttpStatusCode.PreconditionFailed, "Report Method for the collections not supported.");
                }

                string requestBody = await WebDavHelper.GetRequestBodyAsync(context);

                // Only Ms-Author-Via is added here; the content type is taken from the accept
                // type.
                Dictionary<string, string> headers = new Dictionary<string, string>
                {
                    { "Ms-Author-Via", "DAV" }
                };

                // Parsing happens before versions are fetched. A body that is not well-formed XML
                // throws, and the catch turns it into a 400 response.
                string rqType = ParseRequestBody(requestBody);


                // Trimming the trailing slash from PathBase gives the virtual directory prefix
                // passed to the version serializer, so "/dav/" becomes "/dav".
                string virtualPath = context.Request.PathBase.Value.TrimEnd('/');

                DavEntryPath dest = new DavEntryPath(requestPath.Value);

                SortedList<string, IDavVersionInfo> versions = await implementor.GetVersionsAsync(context.User, dest);

                // A null version list is answered with 412 and the VersionNotFound message.
                if (versions == null)
                {
                    return new FuncResponse(HttpStatusCode.PreconditionFailed, Resources.VersionNotFound);
                }
                string resultBody = string.Empty;

                using (IWebWriter ww = WebWriters.GetWriter(acceptType))
                {
                    // The comparison ignores case and matches the lower-case name that
                    // ParseRequestBody returns. An empty type skips writing, and the writer is
                    // only flushed.
                    if (rqType.Equals("version-tree", StringComparison.OrdinalIgnoreCase))
                    {
                        await WriteVersionTreeAsync(versions, virtualPath, ww, dest);

                    }
                    await ww.FlushAsync();
                    resultBody = ww.ToString();
                }
                return new FuncResponse(HttpStatusCode.MultiStatus, Resources.ReportCreatedSuccessfully, resultBody, WebDavHelper.AcceptTypeAsString(acceptType), headers);
            }
            catch (XmlException xe)
            {
                // Malformed XML in the body becomes a 400 that carries the parser's message; any
                // other failure goes through FromException.
                return new FuncResponse(HttpStatusCode.BadRequest, xe.Message, string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                return FuncResponse.FromException(e);
            }
        }

        /// <summary>
        /// Writes a multistatus root in the DAV: namespace with the prefix D, refers to a
        /// versiontree.xslt stylesheet, and lets VersionsSerilializer fill in the versions. The
        /// start and end calls must stay paired in this order so that the document is closed.
        /// </summary>
        private static async Task WriteVersionTreeAsync(SortedList<string, IDavVersionInfo> versions, string virtualDirectory, IWebWriter ww, IDavEntryPath entryPath)
        {
            await ww.WriteStartDocumentAsync("/res/versiontree.xslt");
            await ww.WriteStartObjectAsync("multistatus", false, "D", "DAV:", true);
            await VersionsSerilializer.SerializeVersionsAsync(ww, virtualDirectory, entryPath, versions);
            await ww.WriteEndObjectAsync();
            await ww.WriteEndDocumentAsync();

        }
        /// <summary>
        /// Only the local name of the root element is checked, ignoring its namespace and case, so
        /// both &lt;D:version-tree xmlns:D="DAV:"/&gt; and &lt;VERSION-TREE/&gt; map to
        /// "version-tree". An empty body makes XDocument.Parse throw XmlException.
        /// </summary>
        private static string ParseRequestBody(string requestBody)
        {
            XDocument doc = XDocument.Parse(requestBody);

            if (doc.Root == null)
            {
                return string.Empty;
            }
            if (doc.Root.Name.LocalName.Equals("version-tree", StringComparison.OrdinalIgnoreCase))
            {
                return "version-tree";
            }
            return string.Empty;
        }
    }
}
