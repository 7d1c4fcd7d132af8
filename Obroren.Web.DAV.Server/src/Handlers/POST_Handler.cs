/*
 * Accepts uploads sent by POST in one of two forms. A request with a Tus-Resumable header is a tus
 * creation, which makes an empty entry at the request path through PUT_Handler.Run. Any other
 * request must be multipart/form-data: each file in it is stored under the request path,
 * optionally extended by the qqpath form field. Errors are sent as small JSON bodies labelled
 * text/plain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Microsoft.AspNetCore.Http;

namespace Obroren.Web.DAV.Server.Handlers
{
	public class POST_Handler : IDavHandler
	{
		public string HttpMethod
		{
			get { return "POST"; }
		}
		/// <summary>
		/// Implementation of POST method
		/// </summary>
		/// <param name="context"></param>
		/// <param name="currentUser"></param>
		/// <param name="serviceList"></param>
		/// <param name="mimeLookup"></param>
		/// <returns></returns>
		public FuncResponse Run(HttpContext context,
			UserInfo currentUser,
			Dictionary<string, IDCServices> serviceList,
			Func<ResourcePath, string> mimeLookup)
		{
			try
			{
				if (context.Request.Headers.ContainsKey("Tus-Resumable"))
				{
					return TusUpload(context, currentUser, serviceList);
				}

				// A missing content type, or one that is not multipart/form-data, gives 400 before
				// the body is read.
				if (context.Request.ContentType == null || !context.Request.ContentType.Contains("multipart/form-data"))
					return new FuncResponse(HttpStatusCode.BadRequest,
						"invalid post request",
						"{\"success\": false, \"error\": \"invalid post request\"}",
						"text/plain");

				return PostUpload(context, currentUser, serviceList);
			}
			catch (ObrorenException dex)
			{
				// Backslashes are escaped before quotes so the message fits inside a JSON string.
				// In the other order, the backslash added for each quote would be doubled; for
				// example, a"b must become a\"b.
				string msg = dex.Message.Replace("\\","\\\\").Replace("\"","\\\"");
				return new FuncResponse(dex.HttpStatusCode,
					dex.Message,
					"{\"success\": false, \"error\": \"" + msg + "\"}",
					"text/plain");
			}
		}

		private static FuncResponse TusUpload(HttpContext context, UserInfo currentUser,
			Dictionary<string, IDCServices> serviceList)
		{
			ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));

			// Creation needs an entry URL; a path ending in a slash gives 400.
			if (resourcePath.IsCollectionPath())
			{
				return new FuncResponse(HttpStatusCode.BadRequest, "File URL required");
			}

			string contentType = WebDavHelper.GetRequestContentType(context);

			byte[] inputBytes = GetRequestInput(context);

			// The entry is created with zero bytes and the request's content type, not with the
			// body just read.
			return PUT_Handler.Run(context,
				serviceList,
				currentUser,
				new EntryPath(resourcePath.Value),
				new byte[0],
				contentType,
				Encoding.UTF8,
				false);
		}

		/// <summary>
		/// Read the raw request body
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static byte[] GetRequestInput(HttpContext context)
		{
			using (MemoryStream str = new MemoryStream(4 * 1024))
			{
				context.Request.Body.CopyToAsync(str).Wait();
				return str.ToArray();
			}
		}

		/// <summary>
		/// Upload a file
		/// </summary>
		/// <param name="context"></param>
		/// <param name="currentUser"></param>
		/// <param name="serviceList"></param>
		/// <returns></returns>
		private static FuncResponse PostUpload(HttpContext context, UserInfo currentUser,
			Dictionary<string, IDCServices> serviceList)
		{
			List<RqFile> uploadedFiles = RqHelper.Files(context);

			if (uploadedFiles.Count == 0)
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"no file uploaded",
					"{\"success\": false, \"error\": \"no file uploaded\"}",
					"text/plain");
			}

			// qqpath is appended to the relative path as it is; for example, "/docs/" plus "sub/"
			// gives "/docs/sub/".
			string qqPath    = context.Request.Form["qqpath"].ToString();
			string parentUri = RqHelper.GetRelativePath(context);

			if (!string.IsNullOrEmpty(qqPath))
			{
				parentUri = parentUri + qqPath;
			}

			// The If-None-Match parameter is passed as the last PUT argument for every file.
			bool onlyIfNotExists = RqHelper.GetBoolParamValue(context, "If-None-Match");
			ContainerPath containerPath = new ContainerPath(parentUri);
			// The first file that could not be stored gives the answer; the others are still tried.
			FuncResponse  failed        = null;

			foreach (RqFile formFile in uploadedFiles)
			{
				EntryPath userId = containerPath.AppendEntryName(formFile.FileName);
				int       size   = Convert.ToInt32(formFile.Data.Length);

				byte[] bytes = new byte[size];
				int read = 0;
				// Stream.Read may return fewer bytes than asked for, so it is called in a loop. If
				// the stream ends early, the array is trimmed to the bytes actually read.
				while (read < size)
				{
					int n = formFile.Data.Read(bytes, read, size - read);
					if (n == 0)
						break;
					read += n;
				}
				if (read < size)
					Array.Resize(ref bytes, read);

				string contentType = formFile.ContentType;

				FuncResponse stored = PUT_Handler.Run(context,
					serviceList,
					currentUser,
					userId,
					bytes,
					contentType,
					null,
					onlyIfNotExists);
				// Any status other than 201 counts as a failure, and only the first one is kept.
				// For example, if the second of three files returns 412, the response is that 412,
				// while the first and third are still stored.
				if (stored.HttpStatusCode != HttpStatusCode.Created)
					failed ??= stored;
			}

			// 201 with a JSON success body is returned only when every file was created.
			return failed ?? new FuncResponse(HttpStatusCode.Created, "success", "{\"success\":true}", "text/json");
		}
	}
}
