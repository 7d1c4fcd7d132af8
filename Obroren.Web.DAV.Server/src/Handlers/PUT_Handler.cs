/*
 * Handles a WebDAV PUT by reading the whole request body into memory and storing it in the backend
 * chosen by the path's root. The public Run rejects paths shaped like a collection, then collects
 * the content type, encoding, body bytes and an overwrite flag and passes them to the internal
 * Run. That overload adds a new version when an entry already exists at the path, and otherwise
 * creates a new entry inside the parent container. An ObrorenException raised on that path is
 * returned as a JSON-shaped body carrying the exception's status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class PUT_Handler : IDavHandler
    {
        public string HttpMethod => "PUT";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));
            if (resourcePath.IsCollectionPath())
            {
                // The same text is set as the HTTP reason phrase and also embedded in the returned
                // body.
                context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = Resources.PathsCannotBeEndedWithSlashOrDirSeperator;
                return new FuncResponse(HttpStatusCode.PreconditionFailed, Resources.PathsCannotBeEndedWithSlashOrDirSeperator, "{\"success\": false, \"error\": \"" + Resources.PathsCannotBeEndedWithSlashOrDirSeperator + "\"}", "text/plain");
            }
            string requestContentType = WebDavHelper.GetRequestContentType(context);
            Encoding requestEncoding = WebDavHelper.GetRequestEncoding(context);
            byte[] fileContent = GetRequestInput(context);
            // This flag reaches only PutNewOperation, so an entry that already exists is always
            // given a new version whatever its value.
            bool overWrite = WebDavHelper.GetIfNonMatchParamMissing(context);

            return Run(context, serviceList, currentUser, new EntryPath(resourcePath.Value), fileContent, requestContentType, requestEncoding, overWrite);
        }

        internal static FuncResponse Run(HttpContext context, Dictionary<string, IDCServices> serviceList, UserInfo currentUser, EntryPath entryPath, byte[] fileContent, string contentType, Encoding encoding, bool overWrite)
        {
            try
            {
                string rootName = entryPath.GetRoot().Value.ToLowerInvariant();
                // The backend is picked by the lowercased root segment, so "/Docs/a.txt" and
                // "/docs/a.txt" reach the same service; the "*" entry serves any root that has no
                // entry of its own.
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];
                // Existence is checked as an entry; an existing entry gets a new version,
                // otherwise the code below creates a new entry.
                if (services.ResourceExistsOperation.Run(currentUser, entryPath, ItemType.Entry))
                {
                    IEntry entry = services.GetResourceOperation.Run(currentUser, entryPath);
                    services.PutVersionOperation.Run(currentUser, entry, fileContent);
                    context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = Obroren.Base.Properties.Resources.VersionCreateSuccess;
                    return new FuncResponse(HttpStatusCode.Created, "success", "{\"success\":true}", "text/plain");
                }

                ContainerPath containerPath = entryPath.ParentPath();
                // A null parent means the path is the root itself; the exception is thrown inside
                // the try, so the catch below turns it into a 412 response.
                if (containerPath == null)
                {
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, "cannot put over root");
                }
                string newName = entryPath.ResourceName();
                IContainer containerToPutInto = services.GetResourceOperation.Run(currentUser, containerPath);
                services.PutNewOperation.Run(currentUser, containerToPutInto, fileContent, newName, overWrite, "");
                context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = Obroren.Base.Properties.Resources.CreateSuccess;
                return new FuncResponse(HttpStatusCode.Created, "success", "{\"success\":true}", "text/plain");
            }
            catch (ObrorenException de)
            {
                // Backslashes are doubled before quotes are escaped; in the other order, the
                // backslash added in front of each quote would be doubled as well. Example: a"b\c
                // becomes a\"b\\c.
                string message = de.Message.Replace("\\", "\\\\").Replace("\"", "\\\"");// jsonencode \ and "
                return new FuncResponse(de.HttpStatusCode, de.Message, "{\"success\": false, \"error\": \"" + message + "\"}", "text/plain");
            }
        }

        public static byte[] GetRequestInput(HttpContext context)
        {
            // The whole body is buffered in memory, with 4096 bytes only as the starting capacity.
            // Waiting on the copy keeps the method synchronous. An empty body gives a zero-length
            // array, which is passed on unchanged.
            using (var stream = new MemoryStream(4096))
            {
                context.Request.Body.CopyToAsync(stream).Wait();
                return stream.ToArray();
            }
        }

        private static string GetMIMEType(string fileName)
        {
            return "application/octet-stream";
        }
    }
}
