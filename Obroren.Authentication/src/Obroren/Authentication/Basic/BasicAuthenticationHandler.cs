/*
 * Authenticates requests that carry a Basic Authorization header and answers challenges for that
 * scheme. HandleAuthenticateAsync decodes the base64 credentials, splits them into user name and
 * password, and leaves the decision to the ValidateCredentials event, which also receives the
 * injected user store. Any exception raised while decoding or validating goes to the
 * AuthenticationFailed event instead. HandleChallengeAsync answers 401 with a WWW-Authenticate
 * header, or 500 over plain http unless insecure use is allowed.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.Authentication.Basic
{
    internal class BasicAuthenticationHandler : AuthenticationHandler<BasicAuthenticationOptions>
    {
        private const string _Scheme = "Basic";
        private readonly IUserStore userStore;

        public BasicAuthenticationHandler(IOptionsMonitor<BasicAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder, IUserStore userStore)
            : base(options, logger, encoder)
        {
            this.userStore = userStore;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string authorization = Request.Headers["Authorization"];
            // A signed-in user, a missing or unparsable header, or another scheme gives NoResult
            // rather than Fail. The scheme name matches case-insensitively, so "basic" counts too.
            if (string.IsNullOrEmpty(authorization) || Context.User?.Identity?.IsAuthenticated == true
                || !AuthenticationHeaderValue.TryParse(authorization, out var ai) || !_Scheme.Equals(ai.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticateResult.NoResult();
            }

            try
            {
                // A missing parameter decodes to an empty string, which then fails the colon
                // check; invalid base64 throws and is routed to AuthenticationFailed.
                string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(ai.Parameter ?? string.Empty));
                int colon = credentials.IndexOf(':');
                // IndexOf gives -1 without a colon and 0 for an empty user name, so both fail:
                // "user:pass" splits into "user" and "pass", while ":pass" fails.
                if (colon < 1)
                {
                    return AuthenticateResult.Fail("Invalid or No credentials");
                }

                var context = new ValidateCredentialsContext(Context, Scheme, Options, userStore, credentials[..colon], credentials[(colon + 1)..]);
                await Options.Events.ValidateCredentials(context);
                // A validator that sets no Result leaves the request unauthenticated rather than
                // failed.
                return context.Result ?? AuthenticateResult.NoResult();
            }
            catch (Exception ex)
            {
                var failedContext = new AuthenticationFailedContext(Context, Scheme, Options, ex);
                await Options.Events.AuthenticationFailed(failedContext);
                return failedContext.Result ?? AuthenticateResult.NoResult();
            }
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Basic sends the password in clear, so without https it answers only when insecure use is allowed.
            if (!Request.IsHttps && !Options.AllowInsecureProtocol)
            {
                Logger.LogInformation("Request is http it must be https, Basic Authentication will not respond.");
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                return Task.CompletedTask;
            }
            Response.StatusCode = StatusCodes.Status401Unauthorized;
            Response.Headers.Append("WWW-Authenticate", $"{_Scheme} realm=\"{Options.Realm}\", charset=\"UTF-8\"");
            return Task.CompletedTask;
        }
    }
}
