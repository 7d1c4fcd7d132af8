/*
 * Registers an authentication scheme under the given name that runs BasicAuthenticationHandler
 * with BasicAuthenticationOptions, which the supplied delegate configures.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Obroren.Authentication.Basic;

namespace Microsoft.AspNetCore.Builder
{
    public static class BasicAuthenticationAppBuilderExtensions
    {
        public static AuthenticationBuilder AddBasic(this AuthenticationBuilder builder, string authenticationScheme, Action<BasicAuthenticationOptions> configureOptions)
            => builder.AddScheme<BasicAuthenticationOptions, BasicAuthenticationHandler>(authenticationScheme, configureOptions);
    }
}
