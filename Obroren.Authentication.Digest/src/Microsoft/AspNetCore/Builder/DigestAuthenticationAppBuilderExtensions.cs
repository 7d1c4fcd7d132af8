/*
 * Registers the digest authentication handler with ASP.NET Core authentication through four
 * AddDigest overloads that all funnel into the last one. Overloads without a scheme name use
 * "Digest" from DigestAuthenticationDefaults. Overloads without a configuration delegate pass one
 * that does nothing. Every path ends in AddScheme with DigestAuthenticationOptions and
 * DigestAuthenticationHandler, and the builder is returned for chaining.
 */
using System;
using Obroren.Authentication.Digest;

namespace Microsoft.AspNetCore.Builder
{
    public static class DigestAuthenticationAppBuilderExtensions
    {
        public static Authentication.AuthenticationBuilder AddDigest(
            this Authentication.AuthenticationBuilder builder)
            => AddDigest(builder, DigestAuthenticationDefaults.AuthenticationScheme);

        public static Authentication.AuthenticationBuilder AddDigest(
            this Authentication.AuthenticationBuilder builder,
            string authenticationScheme)
            => AddDigest(builder, authenticationScheme, _ => { });

        public static Authentication.AuthenticationBuilder AddDigest(
            this Authentication.AuthenticationBuilder builder,
            Action<DigestAuthenticationOptions> configureOptions)
            => AddDigest(builder, DigestAuthenticationDefaults.AuthenticationScheme, configureOptions);

        /// <summary>
        /// The scheme name given here is the Scheme.Name the handler puts on the tickets it issues,
        /// so a custom name replaces "Digest" there.
        /// </summary>
        public static Authentication.AuthenticationBuilder AddDigest(
            this Authentication.AuthenticationBuilder builder,
            string authenticationScheme,
            Action<DigestAuthenticationOptions> configureOptions)
            => builder.AddScheme<DigestAuthenticationOptions, Obroren.Authentication.Digest.DigestAuthenticationHandler>(
                authenticationScheme,
                configureOptions);
    }
}
