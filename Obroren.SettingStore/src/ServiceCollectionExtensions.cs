/*
 * Registers three singletons in DI that are built on first resolution and depend on one another in
 * a chain: startup folder settings, the setting store built on them, and MIME types read through
 * that store. Startup settings are bound from configuration or fall back to defaults, and their
 * folders are created when that singleton is first resolved. The setting store gets a security
 * service built from fixed admin names and a logger from the logger factory.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.SettingStore.ActionAuthorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
namespace Obroren.SettingStore;
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddObrorenSettingStore(this IServiceCollection services)
    {
        services.AddSingleton<IStartupSettings>((IServiceProvider serviceProvider) =>
        {
            if (serviceProvider.GetService(typeof(IConfiguration)) is not IConfiguration configuration)
            {
                throw new Exception("IConfiguration implementation not found in DI.");
            }
            {
                // Paths come from the Obroren:AppSettings section. Relative ones are resolved
                // against the application base directory before the folders are created.
                if (configuration.GetSection("Obroren")?.GetSection("AppSettings") != null)
                {//read from configuration
                    // Binding and path normalizing happen before the folders are created, so the
                    // folders are made at their final absolute locations.
                    IStartupSettings startupSettings1 = StartupSettings.Create(configuration);
                    StartupSettings.CreateStartupDirectoryStructure(startupSettings1);

                    return startupSettings1;
                }
            }
            //use default configuration paths
            StartupSettings startupSettings = new StartupSettings();
            // Default paths are already absolute under the application base directory, so no
            // normalizing is done on this branch.
            StartupSettings.CreateStartupDirectoryStructure(startupSettings);
            return startupSettings;
        });

        services.AddSingleton<ISettingStore>((serviceProvider) =>
        {
            var startupSettings = serviceProvider.GetService(typeof(IStartupSettings)) as IStartupSettings;
            if (startupSettings == null)
            {
                throw new Exception("IStartUpSettings implementation not found in DI.");
            }

            String adminAccountName = "administrator";
            String adminGroupName = "administrators";

            // The admin names here are fixed literals; the AuthorizationSettings on the startup
            // settings is not consulted.
            ISecurity securityService = new SettingStoreSecurity(new AuthorizationSettings(adminAccountName, adminGroupName));
            var loggerFactory = serviceProvider.GetRequiredService<ILoggerFactory>();

            if (loggerFactory == null)
            {
                throw new Exception("ILoggerFactory implementation not found in DI.");
            }
            var logger = loggerFactory.CreateLogger<ISettingStore>();

            return new SettingStore(startupSettings, securityService, logger); ;
        });

        services.AddSingleton<IMimeTypes>((serviceProvider) =>
        {
            var settingStore = serviceProvider.GetService(typeof(ISettingStore)) as ISettingStore;
            if (settingStore == null)
            {
                throw new Exception("ISettingStore implementation not found in DI.");
            }

            // As a singleton, this reads the "mimes" setting once, on first resolution, and later
            // changes to it are not seen through this registration.
            return settingStore.MimeTypes;
        });
        return services;
    }
}
