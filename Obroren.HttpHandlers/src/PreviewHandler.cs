using System.Net;
using System.Net.Mime;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

/// <summary>
/// Answers PREVIEW (also GET with "?preview=type"). Serves the rendered preview of a document,
/// "pdf" unless the preview value names another type, for the current version or the one the
/// Version parameter names. An equal If-None-Match gives 304.
/// </summary>
public class PreviewHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "PREVIEW";

    public PreviewHandler(IDAVImplementor implementor)
    {
        this.implementor = implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var parameters = new GetRequestParameters(context);
            var entryPath = new DavEntryPath(parameters.ResourcePath.Value);
            var entryResult = await implementor.GetResourceInfoAsync(context.User, entryPath);
            if (!entryResult.IsSuccess)
            {
                return FuncResponse.FromException(entryResult.Error);
            }

            var entry = entryResult.ValueOrThrow();
            var versionLabel = entry.VersionLabel ?? string.Empty;
            var entVersion = entry.ETag;
            // For a requested version the ETag is that version's checksum.
            if (parameters.GetParams.TryGetValue("VersionLabel", out var requestedVersion))
            {
                var versions = await implementor.GetVersionsAsync(context.User, entryPath);
                if (versions == null || !versions.TryGetValue(requestedVersion, out var version))
                {
                    return new FuncResponse(HttpStatusCode.NotFound, Resources.VersionNotFound, string.Empty, string.Empty);
                }

                versionLabel = requestedVersion;
                entVersion = version?.CheckSum ?? string.Empty;
            }

            if (!string.IsNullOrEmpty(parameters.ETag) && !string.IsNullOrEmpty(entVersion) && parameters.ETag == entVersion)
            {
                return new FuncResponse(HttpStatusCode.NotModified, "not modified", string.Empty, string.Empty);
            }

            var previewType = parameters.GetParams.TryGetValue("preview", out var type) && type.Length > 0 ? type : "pdf";
            var content = await implementor.GetPreviewContent(context.User, entryPath, versionLabel, previewType);
            var fileName = $"{entryPath.ResourceName}.{previewType}";
            var headers = new Dictionary<string, string>
            {
                {"Cache-Control", "public"},
                {"Ms-Author-Via", "DAV"},
                {"Content-Disposition", new ContentDisposition { FileName = Uri.EscapeDataString(fileName), Inline = true }.ToString()}
            };
            // The MIME type is looked up as if the entry ended in the preview type, e.g. "a/report.docx.pdf".
            var mimeType = implementor.MimeLookUp(new DavEntryPath(entryPath.Value + "." + previewType));
            return new FuncResponse(HttpStatusCode.OK, string.Empty, content, mimeType, headers);
        }
        catch (Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }
}
