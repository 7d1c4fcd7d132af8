using Obroren.Web.DAV.Server;
using Microsoft.AspNetCore.Builder;

namespace TelveLin
{
    public static class MiddlewareConstructor
    {
        /// <summary>
        /// Registers TelveLin and passes the options to its constructor next to the RequestDelegate.
        /// </summary>
        public static IApplicationBuilder UseObrorenDavMiddleware(this IApplicationBuilder builder, DavServerOptions options)
        {
            return builder.UseMiddleware<TelveLin>(options);
        }
    }
}
