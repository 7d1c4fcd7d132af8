/*
 * Registers the principal service: a shared logger, the options, action authorization, a user and
 * role store pair chosen by authentication authority, MVC with this assembly's controllers, and
 * authentication. The caller's delegate runs once, immediately, on a temporary object so its
 * values can steer registration. Those values are then copied into the options system. An
 * authority other than BuiltIn or Ntlm throws before MVC or authentication is added.
 */
using Obroren.PrincipalService.Internal;
using Obroren.PrincipalService.NTLM;
using Obroren.PrincipalService.ActionAuthorization;
using Obroren.PrincipalService.Abstractions;
using System;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;


namespace Obroren.PrincipalService
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddObrorenPrincipalService(this IServiceCollection services, Action<PrincipalServiceConfiguration> configurePrincipalServiceConfiguration)
        {
            // Every ILogger request gets this one named logger, including the controllers' logger.
            // The factory lookup runs when the logger is first resolved, so a missing factory
            // fails then rather than here.
            services.AddSingleton(serviceProvider => serviceProvider.GetService<ILoggerFactory>()?.CreateLogger("PrincipalServiceLogger") ?? throw new Exception("ILoggerFactory cannot be found in dependency Injection."));

            var principalServiceConfigurationTemp = new PrincipalServiceConfiguration();
            configurePrincipalServiceConfiguration(principalServiceConfigurationTemp);
            // The ticket cache (dapi/users/GetSession, link sign-in) must exist before it is listed.
            Directory.CreateDirectory(principalServiceConfigurationTemp.TicketCacheLocation);
            // This lambda runs when the options are resolved and copies the already configured
            // values instead of calling the caller's delegate again.
            services.Configure<PrincipalServiceConfiguration>(o =>
            {
                o.OverrideValuesWith(principalServiceConfigurationTemp);
            });

            services.AddSingleton<IActionAuthorization, PrincipalServiceSecurity>();

            if (principalServiceConfigurationTemp.AuthenticationAuthority == AuthenticationAuthority.BuiltIn)
            {
                services.AddSingleton<PrincipalStoreIO>();

                services.AddSingleton<IUserStore, InternalUserStore>();
                services.AddSingleton<IRoleStore, InternalRoleStore>();
            }
            else if (principalServiceConfigurationTemp.AuthenticationAuthority == AuthenticationAuthority.Ntlm)
            {
                // Read by the directory stand-in (stubs/DirectoryServices) where it replaces the Windows directory.
                AppContext.SetData("Obroren.DirectoryStandIn", principalServiceConfigurationTemp.NtlmPrincipalServiceOptions.StandInDirectoryFile);
                services.AddSingleton<IUserStore, NTLMUserStore>();
                services.AddSingleton<IRoleStore, NTLMRoleStore>();
            }
            else
            {
                throw new Exception("Invalid PrincipalServiceConfiguration.AuthenticationAuthority value");
            }


            services
                .AddMvc(options =>
                {
                    // MVC routes requests itself instead of using endpoint routing.
                    options.EnableEndpointRouting = false;
                })
                .AddApplicationPart(Assembly.Load(new AssemblyName("Obroren.PrincipalService")));

            services.AddObrorenAuthentication(principalServiceConfigurationTemp);

            return services;
        }
    }
}
