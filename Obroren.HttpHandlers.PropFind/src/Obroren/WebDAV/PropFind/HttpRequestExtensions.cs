using Obroren.HttpHandlers;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Microsoft.AspNetCore.Http;

namespace Obroren.WebDAV.PropFind
{
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// An allprop request on the request path, for answers whose body is not a PROPFIND (SEARCH).
        /// </summary>
        public static IPropFindRequest GetPropFindRequest(this HttpRequest request, EnumAcceptType acceptType, EnumContentType contentType) =>
            new PropFindRequest(request.PathBase.Value ?? string.Empty, DavResourcePath.Create(WebDavHelper.GetRelativePath(request.HttpContext)),
                contentType, acceptType, DepthType.ResourceOnly, string.Empty);
    }
}
