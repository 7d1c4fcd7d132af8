/*
 * Implements HTTP Digest authentication as an ASP.NET Core scheme in two halves, linked only by
 * the nonce. The challenge replies 401 with a WWW-Authenticate header whose nonce is built from
 * the current UTC ticks and the options salt; no nonce is stored. When a request returns with a
 * Digest Authorization header, the handler parses its parameters and rebuilds the nonce from its
 * embedded ticks to check it and its age. It then hands the username and a digest-checking
 * callback to the ValidateCredentials event, which loads the user, calls the callback and sets the
 * result. Exceptions in that path go to the AuthenticationFailed event.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.Authentication.Digest
{
    internal class DigestAuthenticationHandler : AuthenticationHandler<DigestAuthenticationOptions>
    {
        private const string _Scheme = "Digest";
        /// <summary>
        /// Passed into each ValidateCredentialsContext so the event handler can look up the user;
        /// the handler itself never queries it.
        /// </summary>
        private readonly IUserStore userStore;

        public DigestAuthenticationHandler(
            IOptionsMonitor<DigestAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IUserStore userStore)
            : base(options, logger, encoder, clock)
        {
            this.userStore = userStore;
        }

        protected new DigestAuthenticationEvents Events
        {
            get { return (DigestAuthenticationEvents)base.Events; }
            set { base.Events = value; }
        }

        protected override Task<object> CreateEventsAsync() => Task.FromResult((object)new DigestAuthenticationEvents());

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string authorization = Request.Headers["Authorization"];

            // With no header, this scheme reports nothing, so other schemes can still authenticate
            // the request.
            if (string.IsNullOrEmpty(authorization))
            {
                return AuthenticateResult.NoResult();
            }

            // An already authenticated user is left as is, and the header is not checked again.
            if (Context.User?.Identity != null && Context.User.Identity.IsAuthenticated)
            {
                return AuthenticateResult.NoResult();
            }

            // Parse sits outside the try block, so a malformed header throws to the caller without
            // reaching the AuthenticationFailed event.
            AuthenticationHeaderValue ai = AuthenticationHeaderValue.Parse(authorization);

            if (!_Scheme.Equals(ai.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticateResult.NoResult();
            }

            try
            {
                // Collects each name=value pair. Quoted values may contain commas and spaces;
                // unquoted values stop at a quote, space, comma, tab or line break. For
                // username="bob", nc=00000001 this gives username to bob and nc to 00000001. A
                // repeated name makes ToDictionary throw, which lands in the catch block.
                Dictionary<string, string> vals = Regex.Matches(authorization, "(?<name>\\w+)=(\"(?<val>[^\"]*)\"|(?<val>[^\" ,\\t\\r\\n]+))").Cast<Match>().ToDictionary(m => m.Groups["name"].Value, m => m.Groups["val"].Value);
                string nonce = vals.ContainsKey("nonce") ? vals["nonce"] : null;

                // The nonce is checked before the username, so a stale nonce, or one not built by
                // CreateNonce with the current salt, fails without reaching the user store or the
                // events.
                if (!ValidateNonce(nonce, Options.NonceSalt, Options.NonceValidDuration))
                {
                    Logger.LogInformation("Invalid or No credentials");
                    return AuthenticateResult.Fail("Invalid or No credentials");
                }

                string username = vals.ContainsKey("username") ? vals["username"] : null;

                // A missing username fails with the same message as a bad nonce but is not logged.
                if (username == null)
                {
                    return AuthenticateResult.Fail("Invalid or No credentials");
                }

                // The callback is not run here; the ValidateCredentials event decides whether to
                // call it, passing the password it loads for Username.
                ValidateCredentialsContext validateCredentialsContext = new ValidateCredentialsContext(Context, Scheme, Options, userStore, username, (storedPassword) =>
                {
                    if (storedPassword == null)
                    {
                        // Null becomes empty, so an unknown password still produces a digest,
                        // which simply fails to match, instead of throwing.
                        storedPassword = string.Empty;
                    }

                    string uri = vals.ContainsKey("uri") ? vals["uri"] : null;
                    string cnonce = vals.ContainsKey("cnonce") ? vals["cnonce"] : null;
                    string qop = vals.ContainsKey("qop") ? vals["qop"] : null;
                    string nc = vals.ContainsKey("nc") ? vals["nc"] : null;
                    // A stored value of exactly 32 characters is used as a precomputed HA1, the
                    // length of GetMD5 output. Anything else is hashed as username:realm:password;
                    // for example, bob, realm test and password secret give MD5 of
                    // "bob:test:secret".
                    string ha1 = storedPassword.Length == 32 ? storedPassword : DigestAuthenticationHandler.GetMD5($"{username}:{Options.Realm}:{storedPassword}");
                    // A missing uri still hashes; for a GET request it gives MD5 of "GET:".
                    string ha2 = DigestAuthenticationHandler.GetMD5(Request.Method + ":" + uri);
                    string response = vals.ContainsKey("response") ? vals["response"] : null;
                    // Missing fields format as empty strings, so an absent cnonce yields adjacent
                    // colons rather than an exception. This is the qop=auth form that the
                    // challenge advertises.
                    string serverResponse = DigestAuthenticationHandler.GetMD5(string.Format("{0}:{1}:{2}:{3}:{4}:{5}", ha1, nonce, nc, cnonce, qop, ha2));

                    // Ordinal string comparison against lowercase hex from GetMD5, so a client
                    // response in uppercase hex never matches.
                    return response == serverResponse;
                });

                // The event must set Result, and Principal for success. The default event sets
                // neither, which ends in NoResult below.
                await Options.Events.ValidateCredentials(validateCredentialsContext);

                if (validateCredentialsContext.Result != null)
                {
                    if (!validateCredentialsContext.Result.Succeeded)
                    {
                        return validateCredentialsContext.Result;
                    }

                    // The ticket is built from the Principal that the event assigned, under the
                    // configured scheme name.
                    return AuthenticateResult.Success(new AuthenticationTicket(validateCredentialsContext.Principal, Scheme.Name));
                }

                return AuthenticateResult.NoResult();
            }
            catch (Exception ex)
            {
                AuthenticationFailedContext authenticationFailedContext = new AuthenticationFailedContext(Context, Scheme, Options, ex);

                await Options.Events.AuthenticationFailed(authenticationFailedContext);

                // Outcome of the event: no result set, or NoResult, gives NoResult; a success
                // passes its ticket through; a Fail result rethrows the original exception.
                if (authenticationFailedContext.Result == null)
                {
                    return AuthenticateResult.NoResult();
                }

                if (authenticationFailedContext.Result.Succeeded)
                {
                    return AuthenticateResult.Success(authenticationFailedContext.Result.Ticket);
                }

                if (authenticationFailedContext.Result.None)
                {
                    return AuthenticateResult.NoResult();
                }

                throw;
            }
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Make sure client uses SSL before transmitting the authentication request, or authentication information could be captured
            if (!Request.IsHttps && !Options.AllowInsecureProtocol)
            {
                // This branch adds no WWW-Authenticate header, so the client gets a 500 with a
                // plain-text body rather than a login prompt.
                Logger.LogInformation("Request is http it must be https, Digest Authentication will not respond.");
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                byte[] ex = Encoding.UTF8.GetBytes("Request is http it must be https, Digest Authentication will not respond.");
                Response.Body.Write(ex, 0, ex.Length);
                return Task.CompletedTask;
            }

            // Sent as the CORS allowed methods and as the ALLOW and PUBLIC headers on each
            // challenge.
            const string methods = "ACL, CANCELUPLOAD, CHECKIN, CHECKOUT, COPY, DELETE, GET, HEAD, LOCK, MKCALENDAR, MKCOL, MOVE, OPTIONS, POST, PROPFIND, PROPPATCH, PUT, REPORT, SEARCH, UNCHECKOUT, UNLOCK,PATCH, UPDATE, VERSION-CONTROL";
            Response.Headers.Append("Access-Control-Allow-Credentials", "true");
            Response.Headers.Append("Access-Control-Allow-Headers", "Authorization, Overwrite, Destination, Content-Type, Depth, User-Agent, Translate, Range, Content-Range, Timeout, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, Location, Lock-Token, If,X-Authorization-Method, Accept-Type");
            Response.Headers.Append("Access-Control-Allow-Methods", methods);
            Response.Headers.Append("Access-Control-Allow-Origin", Request.Headers["Origin"].ToString());
            Response.Headers.Append("ALLOW", methods);
            Response.Headers.Append("PUBLIC", methods);
            Response.StatusCode = StatusCodes.Status401Unauthorized;
            // Each challenge gets a fresh nonce from the current UTC time, for example Digest
            // realm="test", nonce="<ticks>-<hash>", algorithm=MD5, qop="auth". With default
            // options it is accepted for 120 minutes from this moment.
            string authenticate = $"{_Scheme}" +
                                  $" realm=\"{Options.Realm}\"" +
                                  $", nonce=\"{DigestAuthenticationHandler.CreateNonce(DateTime.UtcNow, Options.NonceSalt)}\"" +
                                  $", algorithm=MD5" +
                                  $", qop=\"auth\"";
            Response.Headers.Append("WWW-Authenticate", authenticate);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The nonce is the tick count in clear, a dash, then the SHA-1 hex applied three times to
        /// the salt followed by the ticks. Ticks 638000000000000000 with salt s hash
        /// "s638000000000000000" three times and yield "638000000000000000-" plus 40 hex digits.
        /// ValidateNonce rebuilds it from the ticks alone, so every instance checking nonces needs
        /// the same salt.
        /// </summary>
        private static string CreateNonce(DateTime dt, string nonceSalt)
        {
            string data = string.Format("{0}{1}", nonceSalt, dt.Ticks);

            for (int i = 0; i < 3; i++)
            {
                data = DigestAuthenticationHandler.GetSHA1(data);
            }

            return string.Format("{0}-{1}", dt.Ticks, data);
        }

        /// <summary>
        /// Reads the ticks before the first dash and returns false on a missing, non-numeric or
        /// out-of-range value. It then rejects nonces whose issue time plus the duration is before
        /// now. Last, it requires an exact match with the rebuilt nonce, which ties the nonce to
        /// the current salt.
        /// </summary>
        private static bool ValidateNonce(string nonce, string nonceSalt, TimeSpan nonceValidDuration)
        {
            if (string.IsNullOrEmpty(nonce))
            {
                return false;
            }

            DateTime dt;
            try
            {
                dt = new DateTime(long.Parse(nonce.Split('-')[0]), DateTimeKind.Utc);
            }
            catch
            {
                return false;
            }

            // A nonce issued at 10:00 UTC with a 120-minute duration fails from just after 12:00.
            if (dt + nonceValidDuration < DateTime.UtcNow)
            {
                //Nonce is stale
                return false;
            }

            return (nonce == CreateNonce(dt, nonceSalt));
        }

        /// <summary>
        /// Lowercase hex: 16 bytes become 32 characters, the length the HA1 shortcut in the
        /// password callback tests for.
        /// </summary>
        private static string GetMD5(string s)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s));
            return string.Concat(hash.Select(d => d.ToString("x2"))).ToLower();
        }

        /// <summary>
        /// Same hex form as GetMD5, with 20 bytes becoming the 40 characters seen after the dash in
        /// a nonce.
        /// </summary>
        private static string GetSHA1(string s)
        {
            byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(s));
            return string.Concat(hash.Select(d => d.ToString("x2"))).ToLower();
        }

        private static bool IsBrowser(HttpContext context)
        {
            string header = context.Request.Headers["User-Agent"].FirstOrDefault();
            return header != null && header.StartsWith("Mozilla", StringComparison.OrdinalIgnoreCase);
        }
    }
}
