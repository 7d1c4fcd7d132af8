/*
 * Sets up the request pipeline: link authentication, then standard authentication and
 * authorization. For Basic and Digest only, it also adds the invocation tracker and a cookie
 * policy. Middleware runs in the order it is registered here.
 */
using Obroren.Authentication.Invoker;
using Obroren.Authentication.Link;
using Obroren.PrincipalService.Abstractions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Obroren.Authentication
{
    public static class ApplicationBuilderExtensions
    {
        /// <summary>
        /// Obroren system uses authentication &amp; invocation tracker, link authentication.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="authenticationType"></param>
        /// <returns></returns>
        public static IApplicationBuilder UseObrorenAuthentication(this IApplicationBuilder builder, AuthenticationType authenticationType)
        {
            // Registered first, so the link step sees every request before the authentication
            // handlers run.
            builder.UseLinkAuthentication();

            builder.UseAuthentication();

            builder.UseAuthorization();

            switch (authenticationType)
            {
                case AuthenticationType.Basic:
                case AuthenticationType.Digest:
                    // Other authentication types skip this block, so they get neither the invoker
                    // nor the cookie policy.
                    builder.UseMiddleware<AuthenticationInvoker>();

                    // The cookie policy only affects cookies appended by components registered
                    // after it, and requires at least Lax SameSite.
                    builder.UseCookiePolicy(new CookiePolicyOptions
                    {
                        MinimumSameSitePolicy = SameSiteMode.Lax
                    });

                    break;
            }

            return builder;
        }
    }
}
