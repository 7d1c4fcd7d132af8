using System;
using System.Collections.Generic;
using Obroren.HttpHandlers;
using Obroren.WebDAV.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{

    /// <summary>
    /// Extension methods to configure a <see cref="TelveLin.ObrorenWebDavMiddleware"/>.
    /// </summary>
    public static class ServiceCollectionExtensions
    {

        /// <summary>
        /// Add services required to enable Obroren DavMiddleware
        /// </summary>
        public static IServiceCollection AddObrorenDavMiddleware(this IServiceCollection services, Action<IObrorenWebDAVBuilder> builder)
        {
            services.AddOptions();
            // Handlers created through ActivatorUtilities get their constructor arguments from the
            // container, so they may need services that are not registered themselves.
            // OfficeDavHandler and BrowserAndOfficeDavHandler are declared nowhere; kept out of the build.
#if OFFICE_DAV_HANDLERS
            services.AddSingleton<IDavHandler>((serviceProvider) => ActivatorUtilities.CreateInstance<OfficeDavHandler>(serviceProvider));
            services.AddSingleton<IDavHandler>((serviceProvider) => ActivatorUtilities.CreateInstance<BrowserAndOfficeDavHandler>(serviceProvider));
#endif
            services.AddSingleton<IDavHandler, PropFindHandler>();
            services.AddSingleton<IDavHandler, OptionsHandler>();
            services.AddSingleton<IDavHandler, MkColHandler>();
            services.AddSingleton<IDavHandler, HeadHandler>();
            services.AddSingleton<IDavHandler, DeleteHandler>();
            services.AddSingleton<IDavHandler, MoveHandler>();
            services.AddSingleton<IDavHandler, CopyHandler>();
            services.AddSingleton<IDavHandler, PatchHandler>();
            services.AddSingleton<IDavHandler, CheckOutHandler>();
            services.AddSingleton<IDavHandler, PutHandler>();
            services.AddSingleton<IDavHandler, GetHandler>();
            services.AddSingleton<IDavHandler, LockHandler>();
            services.AddSingleton<IDavHandler, UnlockHandler>();
            services.AddSingleton<IDavHandler, PropPatchHandler>();
            services.AddSingleton<IDavHandler, VersionControlHandler>();
            services.AddSingleton<IDavHandler, ReportHandler>();
            services.AddSingleton<IDavHandler, SearchHandler>();
            services.AddSingleton<IDavHandler, PostHandler>();
            services.AddSingleton<IDavHandler, RestoreHandler>();
            services.AddSingleton<IDavHandler, PreviewHandler>();
            services.AddSingleton<IDavHandler, UnCheckoutHandler>();
            services.AddSingleton<IDavHandler>((serviceProvider) => new CheckInHandler(serviceProvider.GetRequiredService<IDAVImplementor>().CheckInResource));
            services.AddSingleton<IDavHandler>((serviceProvider) => new AccessListHandler(serviceProvider.GetRequiredService<IDAVImplementor>().SetAccessControlListAsync));
            // Maps each handler's HttpMethod to the handler. Handlers added by the builder
            // callback below are included too, because the map is filled on first resolution.
            services.AddSingleton((serviceProvider) =>
            {
                Dictionary<string, IDavHandler> dict = new Dictionary<string, IDavHandler>();
                foreach (var item in serviceProvider.GetServices<IDavHandler>())
                {
                    // Add throws on a duplicate key, so two handlers with the same HttpMethod make
                    // resolving the map fail. Keys use the default comparer and are
                    // case-sensitive.
                    dict.Add(item.HttpMethod, item);
                }
                return dict;
            });

            // Runs after the built-in handlers are registered, so the callback can register extra
            // services for them.
            builder(new ObrorenWebDAVBuilder(services));
            return services;
        }

        private class ObrorenWebDAVBuilder : IObrorenWebDAVBuilder
        {
            public ObrorenWebDAVBuilder(IServiceCollection services)
            {
                Services = services;

            }

            public IServiceCollection Services { get; }
        }
        public interface IObrorenWebDAVBuilder
        {
            /// <summary>
            /// Gets the services.
            /// </summary>
            IServiceCollection Services { get; }
        }
    }
}
