/*
 * Request helpers for the ASP.NET Core pipeline. RqHelper reads posted form fields with fixed
 * fallbacks for missing ones and wraps each uploaded file in an RqFile. It also turns the request
 * path into a decoded, slash-prefixed resource path without PathBase or query, and rejects names
 * that end in '.'. RqFile carries a file's stream alongside its field name, file name and headers.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.HelperLibrary;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using files = Obroren.Base.Properties.Resources;

namespace Obroren.Web.DAV.Server
{
    public class RqFile
    {
        #region Private Fields

        /// <summary>
        /// Held as given: RqFile neither copies nor disposes the stream, so whoever owns it must
        /// close it.
        /// </summary>
        private Stream _data;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Content type and disposition start as empty strings rather than null.
        /// </summary>
        public RqFile(string paramName, string fileName, Stream data)
        {
            this.ParamName = paramName;
            this.FileName = fileName;
            this._data = data;
            this.ContentType = "";
            this.ContentDisposition = "";
        }

        public RqFile(string paramName, string fileName, Stream data, string contentType, string contentDisposition)
        {
            this.ParamName = paramName;
            this.FileName = fileName;
            this._data = data;
            this.ContentType = contentType;
            this.ContentDisposition = contentDisposition;
        }

        #endregion Public Constructors

        #region Properties

        public string ContentDisposition { get; set; }

        public string ContentType { get; set; }

        public Stream Data
        {
            get
            {
                return this._data;
            }
        }

        public string FileName { get; set; }

        public string ParamName { get; set; }

        #endregion Properties
    }

    public static class RqHelper
    {
        #region Public Methods

        /// <summary>
        /// A missing field, a null value and text that ParseBool rejects all give false, so a false
        /// result cannot be told apart from absence.
        /// </summary>
        public static bool GetBoolParamValue(HttpContext context, string parameterName)
        {
            if (!context.Request.Form.ContainsKey(parameterName))
            {
                return false;
            }

            var strValue = (string)context.Request.Form[parameterName];
            if (strValue == null)
            {
                return false;
            }

            if (strValue.ParseBool(out bool parsedValue))
            {
                return parsedValue;
            }
            return false;
        }

        public static string GetPostedValue(HttpContext context, string parameterName)
        {
            if (!context.Request.Form.ContainsKey(parameterName))
            {
                // A missing field gives an empty string, and GetStringValue also turns a null into
                // an empty string.
                return "";
            }

            return (string)context.Request.Form[parameterName];
        }

        public static string GetStringValue(HttpContext context, string parameterName)
        {
            string strValue = GetPostedValue(context, parameterName);
            if (strValue == null)
            {
                return string.Empty;
            }

            return strValue;
        }

        /// <summary>
        /// Reading Request.Form makes the framework parse the request body. Each file's stream is
        /// opened here and handed over to its RqFile without being disposed.
        /// </summary>
        public static List<RqFile> Files(HttpContext context)
        {
            var files = new List<RqFile>();
            foreach (IFormFile file in context.Request.Form.Files)
            {
                files.Add(new RqFile(file.Name, file.FileName, file.OpenReadStream(), file.ContentType, file.ContentDisposition));
            }

            return files;
        }

        public static string GetRelativePath(HttpContext context)
        {
            string path = context.Request.Path.Value;
            // Request.Path is already decoded; escape '%' so the later unescape restores it as is.
            return GetRelativePath(context, path.Replace("%", "%25"));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The steps run in this order: an absolute URL is reduced to its path, a leading scheme
        /// and host is removed, PathBase is cut off, and a '/' is added if missing. Then the query
        /// part is dropped, and the remainder is unescaped and checked. For a path "/docs/50%.txt",
        /// the caller passes "/docs/50%25.txt", which unescapes back to "/docs/50%.txt".
        /// </summary>
        private static string GetRelativePath(HttpContext context, string uriPath)
        {
            string relativePath;
            if (uriPath.StartsWithAny(new[] { "http://", "https://" }, StringComparison.OrdinalIgnoreCase))
            {
                Uri u = new Uri(uriPath);
                relativePath = u.AbsolutePath;
            }
            else
            {
                string nonPath = GetNonPathPart(context.Request);
                // GetNonPathPart is empty when the request has no query string, so the scheme and
                // host prefix is removed only for requests that carry one.
                if (nonPath.Length > 0 && uriPath.StartsWith(nonPath.ToLower(), StringComparison.OrdinalIgnoreCase))
                {
                    relativePath = uriPath.Remove(0, nonPath.Length);
                }
                else
                {
                    relativePath = uriPath;
                }
            }

            string pathBase = context.Request.PathBase.Value;
            if (relativePath.StartsWith(pathBase, StringComparison.OrdinalIgnoreCase))
            {
                relativePath = relativePath.Remove(0, pathBase.Length);
            }

            // Ensures the result is rooted, so an empty remainder becomes "/".
            if (!relativePath.StartsWith("/", StringComparison.Ordinal))
            {
                relativePath = "/" + relativePath;
            }

            int queryStringStart = relativePath.IndexOf('?', 0);
            string subString = "";
            if (queryStringStart > -1)
            {
                subString = relativePath.Substring(0, queryStringStart);
            }
            else
            {
                subString = relativePath;
            }

            // Uri.UnescapeDataString keeps '+' as is, so "a+b.txt" stays "a+b.txt".
            var retValue = Uri.UnescapeDataString(subString);
            CheckPath(retValue);
            return retValue;
        }

        public static string GetNonPathPart(HttpRequest request)
        {
            string queryString = request.QueryString.ToString();
            if (string.IsNullOrEmpty(queryString))
            {
                return string.Empty;
            }

            Uri uri = new Uri(request.Scheme + "://" + request.Host.ToUriComponent());
            var absoluteUri = uri.AbsoluteUri;
            var absolutePath = uri.AbsolutePath;

            return absoluteUri.Substring(0, absoluteUri.Length - absolutePath.Length);
        }

        /// <summary>
        /// Rejects with a 400 any path ending in '.', such as "/docs/file." or "/docs/.". It also
        /// turns any ArgumentException raised while reading the extension into a 400 that carries
        /// that exception's message.
        /// </summary>
        private static void CheckPath(string path)
        {
            try
            {
                var temp = Path.GetExtension(path);
                if (path.EndsWith(".", StringComparison.Ordinal))
                {
                    throw new ObrorenException(HttpStatusCode.BadRequest, files.InvalidResourceName);
                }
            }
            catch (ArgumentException ex)
            {
                throw new ObrorenException(HttpStatusCode.BadRequest, ex.Message + " " + files.InvalidResourceName);
            }
        }

        #endregion Private Methods
    }
}
