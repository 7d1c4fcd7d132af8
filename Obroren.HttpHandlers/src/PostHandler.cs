/*
 * Accepts POST uploads in two forms, chosen from the request. A body sent with a Tus-Resumable
 * header is stored whole at the request path. A multipart form is stored as one file per part
 * under the request path, which the form's qqpath field can extend. In both cases the data is
 * first spooled into temp files named by GUIDs under the implementor's temp location. Each file is
 * then stored through the inherited StoreResourceAsync and deleted. Errors come back with JSON
 * text bodies so that form-based callers can read a success flag.
 */
using Obroren.WebDAV.Abstractions;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Obroren.HelperLibrary;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.WebDAV.Serilizaition;

namespace Obroren.HttpHandlers
{
    public class PostHandler : UploadBase, IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "POST";


        public PostHandler(IDAVImplementor implementor)
            : base(implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {
                // The Tus-Resumable header is checked first, so a tus request is handled as a raw
                // body even if it also carries a multipart content type.
                if (context.Request.Headers.ContainsKey("Tus-Resumable"))
                {
                    return await TusUploadAsync(context, context.User);
                }
                if (context.Request.ContentType.Contains("multipart/form-data"))
                {
                    return await PostUploadAsync(context, context.User, cancellationToken);
                }

                return new FuncResponse(HttpStatusCode.BadRequest, "invalid post request", "{\"success\": false, \"error\": \"invalid post request\"}", "text/plain");
            }
            catch (Exception e)
            {
                return FuncResponse.FromExceptionAsJson(e);
            }
        }

        private async Task<IFuncResponse> TusUploadAsync(HttpContext context, ClaimsPrincipal principal)
        {
            DavResourcePath resourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
            if (resourcePath.IsCollectionPath)
            {
                return new FuncResponse(HttpStatusCode.BadRequest, "File URL required");
            }

            // The GUID gives each upload its own temp file name under the temp location.
            string tempFilePath = StringOperations.SetEnding(implementor.GetTempFileLocation(), Path.DirectorySeparatorChar) + Guid.NewGuid().ToString();

            // FileMode.Append creates the file when it is absent, and with a fresh GUID name the
            // body is written from the start.
            using (FileStream fileStream = new FileStream(tempFilePath, FileMode.Append))
            {
                await context.Request.Body.CopyToAsync(fileStream);
            }
            // This path passes false for the store flag and takes no description or version
            // comment from the request, unlike the multipart path.
            IFuncResponse rcResponse = await StoreResourceAsync(context, principal, new DavEntryPath(resourcePath.Value), tempFilePath, false, string.Empty, string.Empty);
            try
            {
                File.Delete(tempFilePath);
            }
            catch (IOException)
            {
            }
            return rcResponse;
        }

        private async Task<IFuncResponse> PostUploadAsync(HttpContext context, ClaimsPrincipal principal, CancellationToken cancellationToken)
        {
            string qqpath = context.Request.Form["qqpath"].ToString();
            // qqpath is later appended to the upload path, so any segment that is exactly "..",
            // split on either kind of slash, is refused up front. "a/../b" fails while "a..b/c"
            // passes.
            if (ContainsParentSegment(qqpath))
            {
                return new FuncResponse(HttpStatusCode.BadRequest, "invalid upload path", "{\"success\": false, \"error\": \"invalid upload path\"}", "text/plain");
            }

            // Every file name is checked before anything is written, so one bad name rejects the
            // whole form. Only the part after the last slash or backslash counts: "dir\report.txt"
            // becomes "report.txt", while "dir/" leaves an empty name and is refused.
            foreach (IFormFile formFile in context.Request.Form.Files)
            {
                string entryName = GetEntryName(formFile.FileName);
                if (entryName.Length == 0 || entryName == "." || entryName == "..")
                {
                    return new FuncResponse(HttpStatusCode.BadRequest, "invalid file name", "{\"success\": false, \"error\": \"invalid file name\"}", "text/plain");
                }
            }

            // SaveFilesAsync writes every part to its own temp file. A form with no file parts
            // gives an empty map and a 400.
            Dictionary<string, string> savedFiles = await SaveFilesAsync(context, implementor.GetTempFileLocation(), cancellationToken);
            if (savedFiles.Count == 0)
            {
                return new FuncResponse(HttpStatusCode.BadRequest, "no file uploaded", "{\"success\": false, \"error\": \"no file uploaded\"}", "text/plain");
            }

            string description = context.Request.Form["description"].ToString();
            string versionComment = context.Request.Form["versionComment"].ToString();

            string uploadPath = WebDavHelper.GetRelativePath(context);
            if (!string.IsNullOrEmpty(qqpath))
            {
                // qqpath is joined to the relative path as a plain string, so any separator
                // between the two must already be in one of them.
                uploadPath += qqpath;
            }

            // This one If-None-Match value is passed to StoreResourceAsync for every file in the
            // form.
            bool IfNonMatchParam = WebDavHelper.GetBoolParamValue(context, "If-None-Match");

            DavCollectionPath uploadContainer = new DavCollectionPath(uploadPath);
            // The first file that could not be stored gives the answer; the others are still tried.
            IFuncResponse failed = null;
            foreach (KeyValuePair<string, string> file in savedFiles)
            {
                // The dictionary keys are the cleaned entry names, so each file lands under its
                // own name inside the upload container.
                DavEntryPath dest = uploadContainer.AppendEntryName(file.Key);
                string tempFilePath = file.Value;
                IFuncResponse stored = await StoreResourceAsync(context, principal, dest, tempFilePath, IfNonMatchParam, description, versionComment);
                if (stored.HttpStatusCode != HttpStatusCode.Created)
                {
                    failed ??= stored;
                }

                try
                {
                    File.Delete(tempFilePath);
                }
                catch (IOException)
                {
                }
            }
            // When every file is stored, a single 201 covers the whole batch; otherwise the first
            // failure's response is returned, even if later files were stored.
            return failed ?? FuncResponse.MessageOnly(HttpStatusCode.Created, "Created, MultiFile ");
        }

        /// <summary>
        /// Temp files are keyed by entry name, so two parts with the same name make Dictionary.Add
        /// throw, and RunAsync turns that into a JSON error. Cancellation is checked before each
        /// part and passed into each copy.
        /// </summary>
        private static async Task<Dictionary<string, string>> SaveFilesAsync(HttpContext context, string tempLocation, CancellationToken cancellationToken)
        {
            Dictionary<string, string> uploadedFiles = new Dictionary<string, string>();

            foreach (IFormFile file in context.Request.Form.Files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string tempFilePath = StringOperations.SetEnding(tempLocation, Path.DirectorySeparatorChar) + Guid.NewGuid().ToString();

                using (Stream stream = File.Create(tempFilePath))
                {
                    await file.CopyToAsync(stream, cancellationToken);
                }
                uploadedFiles.Add(GetEntryName(file.FileName), tempFilePath);
            }
            return uploadedFiles;
        }

        /// <summary>
        /// Keeps only what follows the last '/' or '\' in the client's file name, and treats null
        /// as empty. For example, "C:\docs\a.txt" gives "a.txt".
        /// </summary>
        private static string GetEntryName(string fileName)
        {
            string name = fileName ?? string.Empty;
            int index = name.LastIndexOfAny(new[] { '/', '\\' });
            return index < 0 ? name : name.Substring(index + 1);
        }

        /// <summary>
        /// Splits on both kinds of separator and looks for a segment that is exactly "..". An empty
        /// path gives a single empty segment and passes.
        /// </summary>
        private static bool ContainsParentSegment(string path)
        {
            return Array.IndexOf(path.Split('/', '\\'), "..") >= 0;
        }
    }
}
