/*
 * Handles resumable tus-style chunk uploads to a single entry. The service is chosen by the path's
 * root segment, and the handler makes sure the user holds a lock on the target, either by taking a
 * new one or by refreshing one that is close to expiry. Each chunk is appended to a temporary file
 * named after the lock token, so every chunk sent under the same lock lands in the same file. Once
 * that file holds at least Upload-Length bytes, its whole content goes to PUT_Handler.Run and the
 * file is deleted. Until then, a 204 response reports the new offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;

namespace Obroren.Web.DAV.Server.Handlers
{
	public class PATCH_Handler : IDavHandler
	{
		public string HttpMethod
		{
			get { return "PATCH"; }
		}

		/// <summary>
		/// Implementation of PATCH method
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
				WebDavHelper.GetAcceptType(context);
				ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));

				// The service key is the lowercased root segment; for example, "/Documents/a.txt"
				// gives "documents". When that key is not registered, the "*" service is used.
				ResourcePath resource   = (resourcePath).GetRoot();
				string       serviceKey = (resource).Value.ToLowerInvariant();

				IDCServices service = serviceList.ContainsKey(serviceKey) ? serviceList[serviceKey] : serviceList["*"];

				// A path without a trailing slash that is not an existing entry is tried again as
				// a container; for example, "/docs/x" becomes "/docs/x/". A match then fails the
				// collection check below with 400, and no match at all gives 404.
				if (!resourcePath.IsCollectionPath() && !service.ResourceExistsOperation.Run(resourcePath))
				{
					ContainerPath containerPath = new ContainerPath(resourcePath.Value + "/");
					if (service.ResourceExistsOperation.Run(containerPath))
					{
						resourcePath = containerPath;
					}
					else
					{
						return new FuncResponse(HttpStatusCode.NotFound, "not found.");
					}
				}

				if (resourcePath.IsCollectionPath())
				{
					return new FuncResponse(HttpStatusCode.BadRequest, "bad request");
				}

				// check if a lock already exists
				return service.GetLockInfoOperation.Run(currentUser, resourcePath).Match(
					lockInfo =>
					{
						// A lock with fewer than 600 seconds left is extended to 900 seconds and
						// then read again, so that TusPatch reports the new expiry. If that second
						// read finds nothing, the response is 409.
						if (lockInfo.TimeOutInSecond < 600)
						{
							service.RefreshLockOperation.Run(currentUser, resourcePath, currentUser.UserId.ToString(), 900,
								lockInfo.Locktoken);
							return service.GetLockInfoOperation.Run(currentUser, resourcePath).Match(
								r =>
								{
									return TusPatch(context, serviceList, currentUser, resourcePath, r);
								},
								() =>
								{
									return new FuncResponse(HttpStatusCode.Conflict,
										"cannot retrieve lock info");
								});
						}

						return TusPatch(context, serviceList, currentUser, resourcePath, lockInfo);
					},
					() =>
					{
						// With no existing lock, a 900-second depth-zero lock owned by the user id
						// is taken and then read back. A failure from the lock call is turned into
						// its error response.
						return service.LockOperation.Run(currentUser, resourcePath, currentUser.UserId.ToString(),
								false, 900, DepthType.Zero)
							.Match(
								unit =>
								{
									return service.GetLockInfoOperation.Run(currentUser, resourcePath).Match(
										lockInfo =>
										{
											return TusPatch(context, serviceList, currentUser, resourcePath, lockInfo);
										},
										() =>
										{
											return new FuncResponse(HttpStatusCode.Conflict,
												"cannot retrieve lock info");
										});
								},
								dex => { return FuncResponse.FromException(dex); });
					});
			}
			catch (ObrorenException dex)
			{
				return FuncResponse.FromException(dex);
			}
		}

		private static FuncResponse TusPatch(
			HttpContext context,
			Dictionary<string, IDCServices> serviceList,
			UserInfo currentUser,
			ResourcePath resourcePath,
			ILockInfo lockInfo)
		{
			// The checks run in this order, and the first one that fails returns 400: the
			// Tus-Resumable header, the exact content type, the Upload-Offset header, then a
			// Content-Length.
			if (!context.Request.Headers.ContainsKey("Tus-Resumable"))
			{
				return new FuncResponse(HttpStatusCode.BadRequest, "only tus protocol has been supported.");
			}

			if (context.Request.ContentType != "application/offset+octet-stream")
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"in tus protocol content type must be application/offset+octet-stream");
			}

			if (!context.Request.Headers.ContainsKey("Upload-Offset"))
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"in tus protocol Upload-Offset header required");
			}

			if (context.Request.ContentLength == null)
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"in tus protocol content length required");
			}

			var responseHeaders = new Dictionary<string, string>();
            responseHeaders.Add("Tus-Resumable", "1.0.0");
            // Upload-Expires is the lock's UTC expiry in RFC 1123 form ("r").
            responseHeaders.Add("Upload-Expires", lockInfo.LockeduntilUTC.ToString("r", System.Globalization.CultureInfo.InvariantCulture));

            string tusResumable = "";
            if(context.Request.Headers.ContainsKey("Tus-Resumable"))
                tusResumable = context.Request.Headers["Tus-Resumable"][0];

            long contentLength = context.Request.ContentLength.GetValueOrDefault();

			int fileSize;

			// get the actual file upload position
			if (!int.TryParse(context.Request.Headers["Upload-Offset"][0], out fileSize))
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"in tus protocol Upload-Offset must be non negative integer value");
			}

			// The whole body is buffered in memory and must match Content-Length exactly. For
			// example, a header of 1000 with 800 bytes received gives 400.
			byte[] inputBytes = GetRequestInput(context);

			if (inputBytes.Length != contentLength)
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"in tus protocol Upload-leght is different than content length header.");
			}

			int uploadLength;
			// A missing Upload-Length header turns into an empty string, which fails to parse.
			// Every chunk must therefore carry Upload-Length, not only the first one.
			if (!int.TryParse(context.Request.Headers["Upload-Length"].ToString(), out uploadLength))
			{
				return new FuncResponse(HttpStatusCode.BadRequest,
					"in tus protocol Upload-Length must be non negative integer value");
			}

			// The path is the temp directory plus the lock token, which keeps chunk files apart
			// for each lock.
			string uploadPath = System.IO.Path.GetTempPath() + lockInfo.Locktoken;
			FileInfo fi = new FileInfo(uploadPath);
			// A nonzero offset must equal the current file size. For example, with 1000 bytes on
			// disk and an offset of 1500, the response is 409 with Upload-Offset 1000 so the
			// client can resume from there; with no file on disk, it reports 0.
			if(fileSize>0)
            {
				if(!fi.Exists)
                {
					// the actual uploadpath does not exists
					responseHeaders.Add("Upload-Offset", "0");
					return new FuncResponse(HttpStatusCode.Conflict, AppErrorCode.Unknown, "Invalid Upload-Offset",
						"", "", responseHeaders);
                }
				if(fi.Length!=fileSize)
                {
					// the uploaded file is another than the actual expected
					responseHeaders.Add("Upload-Offset", fi.Length.ToString());
					return new FuncResponse(HttpStatusCode.Conflict, AppErrorCode.Unknown, "Invalid Upload-Offset",
						"", "", responseHeaders);
                }
            }
			else if (fi.Exists)
			{
				// a restart from offset zero discards the bytes of an earlier attempt
				fi.Delete();
			}

			// FileMode.Append creates the file when it is missing. Refresh is needed because
			// FileInfo caches Length from before the append.
			AppendAllBytes(uploadPath, inputBytes);
			fi.Refresh();

			// For example, with Upload-Length 3000, 2000 bytes already stored and a 1000-byte
			// chunk, the size reaches 3000 and the full file is stored through PUT_Handler.Run.
			// The temp file is deleted whatever status PUT returns.
			if (fi.Length >= uploadLength)
			{
				FuncResponse putResponse = PUT_Handler.Run(context,
					serviceList,
					currentUser,
					new EntryPath(resourcePath.Value),
					File.ReadAllBytes(uploadPath),
					String.Empty,
					Encoding.UTF8,
					true);
				File.Delete(uploadPath);
				return putResponse;
			}

			// An incomplete upload answers 204 with the size reached so far as the next offset.
			responseHeaders.Add("Upload-Offset", fi.Length.ToString());
			return new FuncResponse(HttpStatusCode.NoContent, "No Content", string.Empty, "", responseHeaders);
		}

		/// <summary>
		/// Append all bytes of the byte array to end of the file
		/// </summary>
		/// <param name="path"></param>
		/// <param name="bytes"></param>
		public static void AppendAllBytes(string path, byte[] bytes)
		{
			using (FileStream stream = new FileStream(path, FileMode.Append))
			{
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Read the raw request body
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static byte[] GetRequestInput(HttpContext context)
		{
			// The 4 KB is only the starting capacity; the stream grows to hold the whole body.
			using (MemoryStream str = new MemoryStream(4 * 1024))
			{
				// Wait() blocks on the async copy and wraps any failure in AggregateException,
				// which the ObrorenException handler in Run does not catch.
				context.Request.Body.CopyToAsync(str).Wait();
				return str.ToArray();
			}
		}
	}
}
