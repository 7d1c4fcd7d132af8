/*
 * Adds the server's request pipeline to an application builder as one extension call: a named CORS
 * policy, then MVC, then WebDAV handling.
 */
using Microsoft.AspNetCore.Builder;
using Obroren.Base;
using LicenseInfo;
using Microsoft.AspNetCore.Mvc;
using Obroren.SearchService.Abstractions;
using Obroren.StorageCrawler.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Obroren.Services.Search;
using Obroren.Library.StorageCrawler;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Obroren.Abstractions;
using TelveLin.BackgroundServiceContainer;
using Obroren.Common;
using Obroren.WebDAV.Abstractions;
using Obroren.PlugIns;
using Obroren.LibraryServices.Authorization;
using TelveLin.IndexingService;
using TelveLin;
using Obroren.ContentConversionService;
using Obroren.Library;
using Obroren.Library.PreviewRendererService;
using Obroren.Storage.ServiceContainer;
using Obroren.Services.Storage;

namespace Obroren.Server
{
    public static class MiddlewareConstructor
    {
        /// <summary>
        /// Returns the same builder so callers can chain further middleware after it.
        /// </summary>
        public static IApplicationBuilder UseObroren(this IApplicationBuilder builder)
        {
            // The order is significant: CORS runs first so its headers and preflight replies apply
            // to later handlers, and requests with no matching MVC route pass on to the WebDAV
            // middleware.
            return builder
                .UseCors("ObrorenCorsPolicy")
                .UseMvc()
                .UseObrorenWebDAVMiddleware();
        }
    }

}
