/*
 * Serves WebDAV GET for an entry: RunAsync looks up the resource info and answers 404 when that
 * lookup fails. GetResponse takes the ETag and length from either a labelled version or the
 * current resource, and answers 304 when the request's ETag matches. Otherwise it writes caching,
 * type, disposition and length or range headers, then has the implementor stream the content into
 * the response body. Because the body is written directly, GetResponse returns null instead of a
 * FuncResponse at the end. The Content-Range text is built separately by CreateContentRangeHeader.
 */
using Obroren.WebDAV.Abstractions;
using static Obroren.WebDAV.Base.WebDavHelper;
using Obroren.WebDAV.Base;
using System.Net;
using Microsoft.AspNetCore.Http;
using System.Text;
using Properties = Obroren.WebDAV.Base.Properties;

namespace Obroren.HttpHandlers;

public class GetHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "GET";

    public GetHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        var getRequest = GetRequest(context);
        var resourceInfoResult = await implementor.GetResourceInfoAsync(context.User,
                                                                        new DavEntryPath(getRequest.ResourcePath.Value));
        if(resourceInfoResult.IsFailure)
        {
            return FuncResponse.NotFound();
        }

        return await GetResponse(context, implementor.MimeLookUp, resourceInfoResult.Value, getRequest);
    }

    /// <summary>
    /// mimeLookup maps the entry path to the Content-Type. resourceInfo supplies the last-write
    /// date and the file name, and also the default ETag and length when no version is requested.
    /// </summary>
    private async Task<FuncResponse> GetResponse(HttpContext context, Func<DavResourcePath, string> mimeLookup,
                                                 IDavResourceInfo resourceInfo, GetRequestParameters getRequest)
    {
        var versionLabel = string.Empty;
        // A VersionLabel request parameter switches the ETag and length to those of that version.
        // An empty or whitespace label is treated as no label.
        if(getRequest.GetParams.ContainsKey("VersionLabel"))
        {
            versionLabel=getRequest.GetParams["VersionLabel"];
        }
        var entryPath = new DavEntryPath(getRequest.ResourcePath.Value);

        string resourceEtag;
        long contentLength;
        if(!string.IsNullOrWhiteSpace(versionLabel))
        {
            var versions = await implementor.GetVersionsAsync(context.User, entryPath);
            // A null version map and a map without the label both give 404 with the
            // version-not-found message.
            if(versions == null)
            {
                return new FuncResponse(HttpStatusCode.NotFound, Properties.Resources.VersionNotFound, string.Empty, string.Empty);
            }

            if(!versions.ContainsKey(versionLabel))
            {
                return new FuncResponse(HttpStatusCode.NotFound, Properties.Resources.VersionNotFound, string.Empty, string.Empty);
            }

            versions.TryGetValue(versionLabel, out var version);
            // The version's CheckSum serves as its ETag. A null version entry gives an empty ETag
            // and length 0.
            resourceEtag=version?.CheckSum??string.Empty;
            contentLength=version?.ContentLength??0;
            
        }
        else
        {
            resourceEtag=resourceInfo.ETag;
            contentLength=resourceInfo.ContentLength;
        }

        // 304 is returned only when both ETags are non-empty and equal by ordinal string
        // comparison, so a resource without an ETag never gets 304.
        if(!string.IsNullOrEmpty(getRequest.ETag)
        && !string.IsNullOrEmpty(resourceEtag)
        && getRequest.ETag==resourceEtag)
        {
            return new FuncResponse(HttpStatusCode.NotModified, "not modified", string.Empty, string.Empty);
        }

        // The "r" format gives the RFC 1123 form used in HTTP date headers.
        context.Response.Headers
               .Add("Last-Modified", resourceInfo.LastWriteDate.ToUniversalTime().
                                          ToString("r"));
        context.Response.Headers.
                Add("Cache-Control", "public");

        var fileName = resourceInfo.Path.ResourceName;
        var mimeType = mimeLookup(entryPath);
        context.Response.ContentType=mimeType;
        // The file name is percent-escaped with Uri.EscapeDataString before going into an inline
        // Content-Disposition, so the header value carries only ASCII characters.
        var contentDispositionUtf8 =
                new System.Net.Mime.ContentDisposition
                {
                                FileName = Uri.EscapeDataString(fileName),
                                Inline = true
                };

        context.Response.
                Headers.Add("Content-Disposition", contentDispositionUtf8.ToString());



        // For a range, the end defaults to the content length, and Content-Length is the end minus
        // StartByte. E.g. StartByte=100 on a 1000-byte file gives length 900 and "bytes 100 - 999
        // / 1000". Ranged responses carry no ETag.
        if(getRequest.GetParams.ContainsKey("StartByte"))
        {
            long startByte = long.Parse(getRequest.GetParams["StartByte"]);
            // EndByte is inclusive (bytes=0-99 is 100 bytes), so one past it ends the range.
            long endByte = getRequest.GetParams.ContainsKey("EndByte")? long.Parse(getRequest.GetParams["EndByte"]) + 1
                                   : contentLength;
            context.Response.Headers.
                    Add("Content-Range", CreateContentRangeHeader(getRequest.GetParams, contentLength));
            context.Response.StatusCode=(int)HttpStatusCode.PartialContent;
            context.Response.Headers.Add("Content-Length", (endByte-startByte).ToString());
        }
        else
        {
            context.Response.Headers.Add("Content-Length", contentLength.ToString());
            if(!string.IsNullOrEmpty(resourceEtag))
            {
                context.Response.Headers.Add("ETag", resourceEtag);
            }
            context.Response.StatusCode=(int)HttpStatusCode.OK;
        }


        // The implementor receives all request parameters, including StartByte, EndByte and
        // VersionLabel, and writes into the response body. The status and headers are all set
        // above this call because ASP.NET Core does not allow them to change once the body has
        // started.
        await implementor.GetContentAsync(context.User, entryPath, getRequest.GetParams, context.Response.Body);
        return null;
    }

    /// <summary>
    /// Builds "bytes START - END / LENGTH" from the raw parameter strings, using contentLength - 1
    /// when EndByte is absent. E.g. StartByte=0 with no EndByte on a 500-byte file gives "bytes 0 -
    /// 499 / 500".
    /// </summary>
    private static string CreateContentRangeHeader(Dictionary<string, string> getParams, long contentLength)
    {
        var stringBuilder = new StringBuilder("bytes ");
        if(getParams.ContainsKey("StartByte"))
        {
            stringBuilder.Append(getParams["StartByte"]);
        }

        stringBuilder.Append(" - ");
        if(getParams.ContainsKey("EndByte"))
        {
            stringBuilder.Append(getParams["EndByte"]);
        }
        else
        {
            stringBuilder.Append(contentLength-1);
        }

        stringBuilder.Append(" / ");
        stringBuilder.Append(contentLength);

        return stringBuilder.ToString();
    }

}
