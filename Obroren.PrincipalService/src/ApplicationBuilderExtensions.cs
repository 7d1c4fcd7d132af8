/*
 * Adds the authentication middleware to the request pipeline, taking the authentication type from
 * the PrincipalServiceConfiguration options in the application's services; it fails at startup
 * when those options were never registered.
 */
using Microsoft.AspNetCore.Builder;
using System;
using Obroren.Authentication;
using Obroren.PrincipalService.Abstractions;
using Microsoft.Extensions.Options;

namespace Obroren.PrincipalService
{
    public static class ApplicationBuilderExtensions
    {
        /// <summary>
        /// Call after AddObrorenPrincipalService. The authentication type handed on comes from the
        /// options that method registers.
        /// </summary>
        public static IApplicationBuilder UseObrorenPrincipalService(this IApplicationBuilder builder)
        {
            // The pattern match checks for a missing registration and casts in one step, so a null
            // lookup falls into the throw.
            if (builder.ApplicationServices.GetService(typeof(IOptions<PrincipalServiceConfiguration>)) is not IOptions<PrincipalServiceConfiguration> principalServiceSettings)
            {
                throw new Exception("IOptions<PrincipalServiceConfiguration> cannot be found in DI.");
            }
            return builder.UseObrorenAuthentication(principalServiceSettings.Value.AuthenticationType);
        }
    }
}
