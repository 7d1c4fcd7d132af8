/*
 * Registers a Digest authentication scheme on an AuthenticationBuilder. The three shorter
 * overloads fill in defaults (the scheme name "Digest" and no options callback) and forward to the
 * four-argument overload, which pairs DigestAuthenticationOptions with DigestAuthenticationHandler
 * through AddScheme.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Obroren.Authentication.Digest;

namespace Microsoft.AspNetCore.Builder
{
    public static class BasicAuthenticationAppBuilderExtensions
    {
        public static AuthenticationBuilder AddDigest(this AuthenticationBuilder builder)
            => AddDigest(builder, "Digest");

        public static AuthenticationBuilder AddDigest(
            this AuthenticationBuilder builder,
            string authenticationScheme)
            => AddDigest(builder, authenticationScheme, configureOptions: null);

        public static AuthenticationBuilder AddDigest(
            this AuthenticationBuilder builder,
            Action<DigestAuthenticationOptions> configureOptions)
            => AddDigest(builder, "Digest", configureOptions);

        /// <summary>
        /// Every overload ends here. When configureOptions is null, as the scheme-only overload
        /// passes it, the registration adds no options configuration step of its own.
        /// </summary>
        public static AuthenticationBuilder AddDigest(
            this AuthenticationBuilder builder,
            string authenticationScheme,
            Action<DigestAuthenticationOptions> configureOptions)
            => builder.AddScheme<DigestAuthenticationOptions, DigestAuthenticationHandler>(authenticationScheme, configureOptions);
    }
}
