/*
 * Answers a WebDAV REPORT request by parsing the XML body, choosing the backend from the path's
 * root and writing a multistatus document in the format the client accepts. Only a body whose root
 * element is version-tree produces content; it is written by WriteVersionTree through the shared
 * versions serializer. A malformed body becomes a 400 and a backend ObrorenException is converted
 * to its own response.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Web.DAV.Server.ResponseWriters;

using Microsoft.AspNetCore.Http;

using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class Report_Handler : IDavHandler
    {
        public string HttpMethod => "REPORT";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                EnumAcceptType requestType = WebDavHelper.GetAcceptType(context);
                EntryPath entryPath = new EntryPath(WebDavHelper.GetRelativePath(context));
                string requestBody = WebDavHelper.GetRequestBody(context);

                Dictionary<string, string> customHeaders = new Dictionary<string, string>();
                // This header is returned with every successful report.
                customHeaders.Add("Ms-Author-Via", "DAV");

                // The body is parsed before any backend is chosen, so an empty or malformed body
                // goes to the XmlException catch without touching storage.
                string requestType2 = ParseRequestBody(requestBody);
                string rootName = entryPath.GetRoot().Value.ToLowerInvariant();
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];

                string strResult = string.Empty;
                using (var ww = WebWriters.GetWriter(requestType))
                {

                    // For any other root element nothing is written between creating and flushing
                    // the writer, yet the response below is still 207 Multi-Status.
                    if (requestType2.Equals("version-tree", StringComparison.OrdinalIgnoreCase))
                    {
                        WriteVersionTree(currentUser, services, ww, entryPath);
                    }
                    
                    ww.Flush();
                    strResult = ww.ToString();
                }

                // The content type follows the negotiated accept type, so it matches the format
                // the writer produced.
                return new FuncResponse(HttpStatusCode.MultiStatus, Obroren.Base.Properties.Resources.ReportCreatedSuccessfully, strResult, WebDavHelper.AcceptTypeAsString(requestType), customHeaders);
            }
            catch (ObrorenException de)
            {
                return FuncResponse.FromException(de);
            }
            catch (XmlException xe)
            {
                // The parser's message becomes the status text, and the body, content type and
                // headers are left empty.
                return new FuncResponse(HttpStatusCode.BadRequest, xe.Message, string.Empty, string.Empty, new Dictionary<string, string>());
            }
        }

        private static void WriteVersionTree(UserInfo currentUser, IDCServices services, IWebWriter ww, EntryPath entryPath)
        {
            // The opening, the multistatus object, the versions and both end calls must stay in
            // this order for the document to close properly.
            ww.WriteStartDocument("/res/versiontree.xslt");
            ww.WriteStartObject("multistatus", false, "D", "DAV:", true);

            var versions = services.GetVersionsOperation.Run(currentUser, entryPath);
            VersionsSerilializer.SerializeVersions(ww, entryPath, versions);

            ww.WriteEndObject();
            ww.WriteEndDocument();
        }

        /// <summary>
        /// Only the local name is compared, so a namespace prefix on the root does not matter.
        /// XDocument.Parse throws XmlException on an empty or malformed body, and that exception is
        /// not a ObrorenException.
        /// </summary>
        private static string ParseRequestBody(string requestBody)
        {
            if (XDocument.Parse(requestBody).Root.Name.LocalName.Equals("version-tree", StringComparison.OrdinalIgnoreCase))
            {
                return "version-tree";
            }

            return "";
        }
    }
}
