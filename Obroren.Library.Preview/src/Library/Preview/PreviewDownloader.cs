/*
 * Serves the PDF preview of a stored resource over HTTP. It picks the service registered for the
 * path's root segment, resolves the entry and either a requested version or the current ETag, and
 * answers 304 when the client's ETag matches. It then checks the caller's privileges and returns
 * the PDF from the preview cache, where the file is named by the content checksum. When that file
 * is absent it is rendered on demand through PreviewRenderer, and a render that leaves no file
 * yields 404.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Web.DAV.Server;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mime;

namespace Obroren.Library.Preview
{
	internal static class PreviewDownloader
	{
		public static FuncResponse Download(HttpContext context, UserInfo currentUser,
			IContentConversionService contentConversionService, Dictionary<string, IDCServices> serviceList,
			Func<ResourcePath, string> mimeLookup, string previewCacheRoot)
		{
			var parameters = new GetRequestParameters(context);
			// The lowercased root segment selects the service, and unknown roots fall back to the
			// "*" entry, which must be present or the dictionary indexer throws
			// KeyNotFoundException.
			var path = parameters.ResourcePath.GetRoot().Value.ToLowerInvariant();
			var service = serviceList.ContainsKey(path)
				? serviceList[path]
				: serviceList["*"];
			var entVersion = string.Empty;
			var checkSum = string.Empty;
			var entry = service.GetResourceOperation.Run(currentUser, new EntryPath(parameters.ResourcePath.Value));
			var versionNumber = VersionNumber.Empty;
			// A VersionLabel that does not parse is treated as no label, so the current content is
			// served instead of a 404.
			if (parameters.GetParams.ContainsKey("VersionLabel") &&
				VersionNumber.TryParse(parameters.GetParams["VersionLabel"], out var versionNr))
			{
				versionNumber = versionNr;
			}

			if (!versionNumber.IsEmpty())
			{
				var versions = service.GetVersionsOperation.Run(currentUser, entry.Path);
				if (!versions.ContainsKey(versionNumber))
				{
					return new FuncResponse(HttpStatusCode.NotFound, Resources.VersionNotFound, string.Empty,
						string.Empty);
				}

				// A version found but null leaves the checksum empty, which later ends in 404
				// because nothing can be cached under an empty name.
				versions.TryGetValue(versionNumber, out var version);
				entVersion = version?.CheckSum ?? string.Empty;
				checkSum = entVersion;
				var len = version?.ContentLength ?? 0;
			}
			else
			{
				(entVersion, checkSum) = service.GetETag.Run(currentUser, entry.Path);
				var len = entry.ContentLength;
			}

			// Answers 304 only when the client's ETag and the resolved one are both non-empty and
			// equal.
			if (!string.IsNullOrEmpty(parameters.ETag) && !string.IsNullOrEmpty(entVersion) &&
				parameters.ETag == entVersion)
			{
				return new FuncResponse(HttpStatusCode.NotModified, "not modified", string.Empty, string.Empty);
			}

			var headers = new Dictionary<string, string>
			{
				{"Cache-Control", "public"},
				{"Ms-Author-Via", "DAV"},
			};
			var result = string.Empty;
			var fileName = $"{entry.Path.ResourceName()}.pdf";
			var mimeType = mimeLookup(new EntryPath(entry.Path.Value + ".pdf"));

			var privilegeSet = service.ReadAccessControlList.ReadCurrentUserPrivilegeSet(currentUser, entry.Path);
			var privilegeForPreview = false;
			// Any one of Read, Preview or All grants the preview. This check runs after the 304
			// branch, so a matching ETag is answered before privileges are read.
			foreach (var privilege in privilegeSet)
			{
				if (privilege == Privileges.Read || privilege == Privileges.Preview ||
					privilege == Privileges.All)
				{
					privilegeForPreview = true;
				}
			}

			if (!privilegeForPreview)
			{
				return new FuncResponse(HttpStatusCode.Forbidden, Resources.AccessForbiddenForPreviewOnResource,
					string.Empty, string.Empty);
			}

			// The cache key is the checksum alone, so identical content at different paths shares
			// one PDF. With an empty checksum the path is the cache directory itself, for which
			// File.Exists is false.
			var completePdfPath = $"{previewCacheRoot}{checkSum}";
			if (!System.IO.File.Exists(completePdfPath))
			{
				PreviewRenderer.RenderPdf(contentConversionService,service.GetContentOperation, previewCacheRoot, entry.Path.Value, checkSum);
			}

			// Checked again because RenderPdf returns silently for collections, unconvertible
			// extensions and empty checksums, leaving no file behind.
			if (!System.IO.File.Exists(completePdfPath))
			{
				return new FuncResponse(HttpStatusCode.NotFound, Resources.ResourceHasNotPreview,
					string.Empty, string.Empty);
			}

			var pdfFile = System.IO.File.ReadAllBytes(completePdfPath);
			var httpCode = (int) HttpStatusCode.OK;
			headers.Add("Content-Length", pdfFile.Length.ToString());
			// Inline disposition lets a browser show the PDF rather than save it.
			var contentDisposition = new ContentDisposition
			{
				FileName = Uri.EscapeUriString(fileName),
				Inline = true,
			};
			headers.Add("Content-Disposition", contentDisposition.ToString());
			return new FuncResponse((HttpStatusCode) httpCode, result, pdfFile, mimeType, headers);
		}
	}
}
