/*
 * Carries the exception caught while the handler processes a digest Authorization header to the
 * AuthenticationFailed event. The handler then reads the Result set on this context to choose
 * between success, no result, or rethrowing the exception.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;

namespace Obroren.Authentication.Digest
{
    public class AuthenticationFailedContext : ResultContext<DigestAuthenticationOptions>
    {
        public AuthenticationFailedContext(HttpContext context, AuthenticationScheme scheme, DigestAuthenticationOptions options, Exception exception)
            : base(context, scheme, options) => Exception = exception;

        public Exception Exception { get; set; }
    }
}
