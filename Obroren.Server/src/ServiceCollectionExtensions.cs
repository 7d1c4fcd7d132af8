/*
 * Registers the server's services in the dependency-injection container through one call,
 * AddObroren, which Program runs before the host is built. Several objects play more than one
 * role: one ActivityLogger and one Crawler instance are each forwarded to several service types.
 * The background services are also gathered into a single List<IBackgroundService>. Factories that
 * look up ISettingStore, IStartupSettings or ILoggerFactory run only on first resolution, so a
 * missing dependency surfaces then as an exception, not during registration. The caller's callback
 * runs last on the same IServiceCollection, so its registrations follow every default.
 */
using System;
using System.Collections.Generic;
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
using Obroren.ContentConversionService;
using Obroren.Library;
using Obroren.Library.PreviewRendererService;
using Obroren.Storage.ServiceContainer;
using Obroren.Services.Storage;

namespace Obroren.Server
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Returns the same collection for chaining. builder is invoked unconditionally at the end,
        /// so passing null throws there.
        /// </summary>
        public static IServiceCollection AddObroren(this IServiceCollection services, Action<IObrorenBuilder> builder)
        {
            // Enable CORS
            services.AddCors(options => 
            {
                // The origin predicate accepts every origin, together with any method and any
                // header. The policy takes effect only where something refers to it by the name
                // ObrorenCorsPolicy.
                options.AddPolicy("ObrorenCorsPolicy", as_ => as_
                .SetIsOriginAllowed(i => true)
                .AllowAnyMethod()
                .AllowAnyHeader());
            });
            
            // Options
            services.AddOptions();

            // Logging
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger>(serviceProvider =>
                serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("General")
            );
            // A transient ILogger<IObrorenBuilder> is created from ILoggerFactory on every
            // resolution. The throw fires only when one is requested and no factory is registered.
            services.AddTransient(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<IObrorenBuilder>() : throw new Exception("ILoggerFactory implementation not found in DI."));

            // Activity logger
            services.AddSingleton<ActivityLogService.ActivityLogger>();
            // IActivityLogService and IBackgroundService on the next line both forward to the one
            // ActivityLogger singleton instead of building their own, so both roles share one
            // instance.
            services.AddSingleton<IActivityLogService>(ay => ay.GetRequiredService<ActivityLogService.ActivityLogger>());
            services.AddSingleton<IBackgroundService>(az => az.GetRequiredService<ActivityLogService.ActivityLogger>());

            // IStorageService
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger<StorageServiceContainer>>(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<StorageServiceContainer>() : throw new Exception("ILoggerFactory implementation not found in DI."));
            // StorageServiceContainer receives the typed logger registered on the line just above.
            services.AddSingleton<Storage.Abstractions.IStorageService, Storage.ServiceContainer.StorageServiceContainer>();
            services.AddMemoryCache();

            // Stuff support
            services.AddSingleton<Obroren.Base.IAuthorizationSettings>(serviceProvider => serviceProvider.GetService(typeof(IStartupSettings)) is IStartupSettings settings ? settings.AuthorizationSettings : throw new Exception("IStartupSettings implementation not found in DI."));
            // ISecurity is LibraryAuthorization. IAuthorizationSettings above is taken from
            // IStartupSettings, which this method does not register itself.
            services.AddSingleton<Obroren.Base.ISecurity, Obroren.LibraryServices.Authorization.LibraryAuthorization>();
            // This only adds a License factory; its log block appears on first resolution of
            // License, not during this call.
            RegisterLicense(services);
            services.AddSingleton<Obroren.NotificationService.Abstractions.INotificationService, TelveLin.NotificationServiceContainer>();

            // IContentConversionService

            services.AddSingleton<Microsoft.Extensions.Logging.ILogger<IContentConvertor>>(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<IContentConvertor>() : throw new Exception("ILoggerFactory implementation not found in DI."));
            services.AddSingleton<IContentConversionService, ContentConverterService>();

            // Search service
            services.AddSingleton<ActionQueue>();
            // ActionQueue and CrawlerQueue are singletons, so every service that takes one
            // receives the same queue.
            services.AddSingleton<Obroren.Common.CrawlerQueue>();
            services.AddSingleton<ISearchService, ObrorenSearchService>();
            // The indexing service is added only as one more IBackgroundService, not under its own
            // type.
            services.AddSingleton<IBackgroundService, ObrorenIndexingService>();

            // StorgeCrawler
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger<IStorageCrawler>>(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<IStorageCrawler>() : throw new Exception("ILoggerFactory implementation not found in DI."));
            // SearchExclusion is built once, from the ISettingStore's SearchExclusionList, when it
            // is first resolved.
            services.AddSingleton(serviceProvider => serviceProvider.GetService<ISettingStore>() is ISettingStore settingStore ? new SearchExclusion(settingStore.SearchExclusionList) : throw new Exception("ISettingStore implementation cannot be found in DI."));
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger<IStorageCrawler>>(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<IStorageCrawler>() : throw new Exception("ILoggerFactory implementation not found in DI."));
            // Crawler is registered once under its own type. The two lines below forward
            // IStorageCrawler and IBackgroundService to that instance, so crawl requests and the
            // background run reach the same object.
            services.AddSingleton<Crawler>();
            services.AddSingleton<IStorageCrawler, Crawler>(ba => ba.GetRequiredService<Crawler>());
            services.AddSingleton<IBackgroundService, Crawler>(bb => bb.GetRequiredService<Crawler>());

            //  Obroren services
            services.AddSingleton<Microsoft.Extensions.Logging.ILogger<IDCServices>>(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<IDCServices>() : throw new Exception("ILoggerFactory implementation not found in DI."));
            services.AddSingleton<IDCServices, LibraryService>();

            // Repo service
            services.AddSingleton<IRepoServiceContainer>(serviceProvider =>
            {
                // Every IDCServices registration is added in registration order; LibraryService is
                // one of them. Those added by the builder callback are included as well, because
                // this factory runs after the provider is built.
                var repoServiceContainer = new RepoServiceContainer();
                var obrorenServices = serviceProvider.GetServices<IDCServices>();
                foreach (var obrorenService in obrorenServices)
                {
                    repoServiceContainer.RegisterRepoService(obrorenService);
                }
                return repoServiceContainer;
            });
            services.AddSingleton<ILogger<IBackgroundService>>(serviceProvider => serviceProvider.GetService<ILoggerFactory>() is ILoggerFactory factory ? factory.CreateLogger<IBackgroundService>() : throw new Exception("ILoggerFactory implementation not found in DI."));

            services.AddSingleton<IPreviewCacheStorage, PreviewCacheStorage>();
            // The preview renderer joins the other IBackgroundService registrations; its cache
            // storage on the line above is a singleton.
            services.AddSingleton<IBackgroundService, PreviewRenderService>();


            // Copies all IBackgroundService registrations into one list, in registration order.
            // The four added in this method come in the order ActivityLogger, indexing service,
            // Crawler, preview renderer. The forwarded ones resolve to the existing singletons, so
            // the list holds the same instances.
            services.AddSingleton<List<IBackgroundService>>(serviceProvider =>
            {
                var backgroundServices = new List<IBackgroundService>();
                var registeredBackgrounds = serviceProvider.GetServices<IBackgroundService>();
                foreach (var background in registeredBackgrounds)
                {
                    backgroundServices.Add(background);
                }
                return backgroundServices;
            });

            // The background service
            services.AddSingleton<BackgroundServiceContainer>();

            // The DAV interceptor
            services.AddSingleton<IDAVImplementor, Obroren.DAV.ObrorenDAV>();
            // The DAV middleware is registered with an empty configuration callback;
            // IDAVImplementor above supplies ObrorenDAV to it.
            services.AddObrorenDavMiddleware(action => { });

            // Background service starter
            services.AddHostedService<BackgroundJobBeater>();

            #region MVC

            // Endpoint routing is switched off, which ASP.NET Core MVC requires before UseMvc can
            // be used. The application part adds the controllers of the Obroren.SettingStore
            // assembly. That assembly is loaded by name, so this line throws if it cannot be
            // found.
            services.AddMvc(options =>
            {
                options.EnableEndpointRouting = false;
            })
            .AddApplicationPart(System.Reflection.Assembly.Load(new System.Reflection.AssemblyName("Obroren.SettingStore")));

            // The second AddMvc call repeats the option and adds the controllers of the
            // Obroren.Api assembly to the same MVC setup.
            services.AddMvc(options =>
            {
                options.EnableEndpointRouting = false;
            })
            .AddApplicationPart(System.Reflection.Assembly.Load(new System.Reflection.AssemblyName("Obroren.Api")));

            #endregion

            // The caller's callback runs last and gets the same collection, so its registrations
            // come after the defaults. For a single-service lookup the container returns the last
            // registration, which lets the callback replace any default above.
            builder(new ObrorenBuilder(services));
            
            return services;
        }

        /// <summary>
        /// Adds a License singleton whose factory reads the license from ISettingStore, logs a
        /// framed summary of it and returns it.
        /// </summary>
        private static void RegisterLicense(IServiceCollection services) {
            services.AddSingleton<LicenseInfo.License>(serviceProvider => {
                // Both lookups throw a plain Exception when the service is absent. The non-generic
                // ILogger is the "General" logger registered in AddObroren.
                var settingsStore = serviceProvider.GetService(typeof(ISettingStore)) as ISettingStore;
                if (settingsStore == null) {
                    throw new Exception("ISettingStore implementation not found in DI.");
                }

                var logger = serviceProvider.GetService(typeof(ILogger)) as ILogger;
                if (logger == null) {
                    throw new Exception("ILogger implementation not found in DI.");
                }
                
                logger.LogInformation("---- License information ----------");

                var result = settingsStore.License;
                // Organization and contact details are logged only when a license was actually
                // read, meaning the status is neither Unknown nor NotFound.
                if (settingsStore.License.LicenseStatus != LicenseStatus.Unknown && settingsStore.License.LicenseStatus != LicenseStatus.NotFound) {
                    logger.LogInformation("Organization : " + result.LicenseInformation.Organization);
                    logger.LogInformation("Deparment .. : " + result.LicenseInformation.Department);
                    logger.LogInformation("Address .... : " + result.LicenseInformation.Address);
                    logger.LogInformation("City ....... : " + result.LicenseInformation.City);
                    logger.LogInformation("State ...... : " + result.LicenseInformation.State);
                    logger.LogInformation("Country .... : " + result.LicenseInformation.Country);
                    logger.LogInformation("Web site ... : " + result.LicenseInformation.WebAddress);
                    logger.LogInformation("Contact .... : " + result.LicenseInformation.ContactInformation);
                    logger.LogInformation("Email ...... : " + result.LicenseInformation.ContactEmail);
                    logger.LogInformation("Phone ...... : " + result.LicenseInformation.Phone);
                    logger.LogInformation("License .... : " + result.LicenseInformation.LicenseType);
                    // The license type is matched case-insensitively. trial logs its expiration
                    // date; rental, owner and customer log the subscription end date; any other
                    // type logs neither.
                    switch (result.LicenseInformation.LicenseType.ToLowerInvariant()) {
                        case "trial": {
                            logger.LogInformation("Expiration . : " + result.LicenseInformation.ExpirationDate);
                            break;
                        }

                        case "rental":
                        case "owner":
                        case "customer": {
                            logger.LogInformation("Subscription End Date : " + result.LicenseInformation.SubcriptionEndDate);
                            break;
                        }
                    }
                }
                
                // Severity follows the status. NotFound, Unknown, TamperedLicense and
                // InvalidLicense are logged as critical with the restricted-mode line. The three
                // OK statuses are informational and ExpiredLicense is a warning. Any other status
                // logs only the frame lines.
                switch (settingsStore.License.LicenseStatus) {
                    case LicenseStatus.NotFound: {
                        logger.LogCritical(settingsStore.License.LicenseMessage);
                        logger.LogCritical("OBROREN will run in restricted mode !");
                        break;
                    }
                    case LicenseStatus.Unknown:
                    case LicenseStatus.TamperedLicense:
                    case LicenseStatus.InvalidLicense: {
                        logger.LogCritical(settingsStore.License.LicenseMessage);
                        logger.LogCritical("OBROREN will run in restricted mode !");
                        break;
                    }
                    case LicenseStatus.LicenseOk:
                    case LicenseStatus.LicenseOkButNoInternetAccessSoRenewalCannotBeDetermined:
                    case LicenseStatus.LicenseOkSubscriptionOutDated: {
                        logger.LogInformation(settingsStore.License.LicenseMessage);
                        break;
                    }
                    case LicenseStatus.ExpiredLicense: {
                        logger.LogWarning(settingsStore.License.LicenseMessage);
                        break;
                    }
                }

                logger.LogInformation("----------------------------------");
                // The license read at the start of the factory is the value cached as the
                // singleton.
                return result;
            });
        }

        // The callback of the Builder 
        // The whole purpose of this inner class is to indirectly copy the IServiceCollection (this) reference  
        //  and return a ObrorenBuilder instance to the caller.
        private class ObrorenBuilder : IObrorenBuilder
        {
            public ObrorenBuilder(IServiceCollection services)
            {
                Services = services;
            }

            /// <summary>
            /// This is the very collection passed to AddObroren, so anything added through it lands
            /// in the same container.
            /// </summary>
            public IServiceCollection Services { get; }
        }
    }

    /// <summary>
    /// Handed to the AddObroren callback; it exposes only the service collection.
    /// </summary>
    public interface IObrorenBuilder
    {
        IServiceCollection Services { get; }
    }
}
