/*
 * Registers the authentication schemes chosen by the principal service configuration: Negotiate
 * for Ntlm, or a JWT bearer default paired with Basic or Digest challenges. In the Basic and
 * Digest paths, a passing credential check builds a claims principal from the user store's user,
 * then mints a JWT and writes it as a session cookie through AuthenticationHelper. A link sign-in
 * callback is registered for every type. It signs in "guest-" tickets by minting a token and
 * "sid-" tickets by reading a token file from the ticket cache. The configuration object is
 * captured by the callbacks and read each time they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Obroren.Authentication;
using Obroren.Authentication.Basic;
using Obroren.Authentication.Digest;
using Obroren.Authentication.Link;
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Microsoft.AspNetCore.Builder
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Obroren authentication registration.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="principalServiceConfiguration"></param>
        /// <returns></returns>
        public static AuthenticationBuilder AddObrorenAuthentication(this IServiceCollection services, PrincipalServiceConfiguration principalServiceConfiguration)
        {
            // Registered before the switch, so it exists for every authentication type, Ntlm
            // included.
            services.AddSingleton(sp =>
            new LinkAuthenticationOptions(
                (httpContext, ticketId) =>
                {
                    LinkAuthenticationSignIn(httpContext, ticketId, principalServiceConfiguration);
                })
                );

            // A type without a branch reaches the default case and throws, so no builder is
            // returned for it.
            switch (principalServiceConfiguration.AuthenticationType)
            {
                case AuthenticationType.Ntlm:
                    // Only the Negotiate scheme is added here, with no JWT validation and no
                    // session cookie.
                    return services.AddAuthentication("Negotiate")
                        .AddNegotiate();

                case AuthenticationType.Basic:
                    // Needed because EventsType below makes the JWT handler resolve its events
                    // object from the service provider. Without this registration that lookup
                    // fails.
                    services.AddTransient<ObrorenJwtEvents>();

                    return services
                        .AddAuthentication(options =>
                        {
                            // Requests are authenticated with the bearer token by default.
                            // Challenges and forbids go to Basic, so a client that is refused is
                            // asked for Basic credentials.
                            options.DefaultScheme = "Bearer";
                            options.DefaultSignInScheme = "Bearer";
                            options.DefaultChallengeScheme = "Basic";
                            options.DefaultForbidScheme = "Basic";
                        })
                        .AddJwtBearer(options =>
                        {
                            // Issuer and audience are both checked against the same configured
                            // Issuer value, and tokens must be signed with the UTF-8 bytes of
                            // SecretKey.
                            options.TokenValidationParameters = new TokenValidationParameters
                            {
                                ValidateIssuer = true,
                                ValidateAudience = true,
                                ValidateLifetime = true,
                                ValidateIssuerSigningKey = true,
                                ValidIssuer = principalServiceConfiguration.Issuer,
                                ValidAudience = principalServiceConfiguration.Issuer,
                                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(principalServiceConfiguration.SecretKey))
                            };

                            options.EventsType = typeof(ObrorenJwtEvents);
                        })
                        .AddBasic("Basic", options =>
                        {
                            // The realm is also part of the hashed string checked below, so a
                            // stored hash made with a different realm will not match.
                            options.Realm = principalServiceConfiguration.Realm;
                            options.AllowInsecureProtocol = principalServiceConfiguration.AllowInsecureProtocol;

                            options.Events = new BasicAuthenticationEvents
                            {
                                OnAuthenticationFailed = async context => { await Task.Run(() => { }); },
                                OnValidateCredentials = async validateCredentialsContext =>
                                {
                                    try
                                    {
                                        // If the store throws PrincipalServiceException, the catch
                                        // below ends the handler without calling Success or Fail.
                                        var userInfo = await validateCredentialsContext.UserStore.GetUserAsync(validateCredentialsContext.Username, true);
                                        var storedPassword = await validateCredentialsContext.UserStore.GetStoredPasswordAsync(validateCredentialsContext.Username);

                                        // The stored value is compared with the hex MD5 of
                                        // "username:realm:password", with only the username
                                        // lowercased. For example, user "User1" in realm R with
                                        // password p is checked against MD5 of "user1:R:p". The
                                        // comparison ignores case, so uppercase hex in the store
                                        // also matches.
                                        if (MD5Hash($"{validateCredentialsContext.Username.ToLowerInvariant()}:{principalServiceConfiguration.Realm}:{validateCredentialsContext.Password}").Equals(storedPassword,StringComparison.OrdinalIgnoreCase))
                                        {
                                            validateCredentialsContext.Principal = new ClaimsPrincipal(
                                                new ClaimsIdentity(userInfo.Claims(), validateCredentialsContext.Scheme.Name));

                                            // Sets the principal on the context directly, so the
                                            // rest of the request sees it, as well as reporting it
                                            // through Success.
                                            validateCredentialsContext.HttpContext.User = validateCredentialsContext.Principal;

                                            validateCredentialsContext.Success();

                                            // After success, a JWT is minted from the same user
                                            // info and written to the response as a session
                                            // cookie.
                                            var token = AuthenticationHelper.GenerateJWT(userInfo, principalServiceConfiguration);
                                            var jwt = AuthenticationHelper.JWTAsString(token);
                                            AuthenticationHelper.SetSessionCookie(validateCredentialsContext.Response, jwt, principalServiceConfiguration);
                                        }
                                        else
                                        {
                                            // The failure message is fixed. It does not say
                                            // whether the user or the password was wrong.
                                            validateCredentialsContext.Fail("obroren user authentication failed.");
                                        }
                                    }
                                    catch (PrincipalServiceException)
                                    {
                                    }

                                    await Task.CompletedTask;
                                }
                            };
                        });

                case AuthenticationType.Digest:
                    // Needed for the same reason as in the Basic branch: EventsType below resolves
                    // this type from the service provider.
                    services.AddTransient<ObrorenJwtEvents>();

                    return services
                        .AddAuthentication(options =>
                        {
                            options.DefaultScheme = "Bearer";
                            options.DefaultSignInScheme = "Bearer";
                            // Same layout as the Basic branch, except that challenges and forbids
                            // go to Digest.
                            options.DefaultChallengeScheme = "Digest";
                            options.DefaultForbidScheme = "Digest";
                        })
                        .AddJwtBearer(options =>
                        {
                            options.TokenValidationParameters = new TokenValidationParameters
                            {
                                ValidateIssuer = true,
                                ValidateAudience = true,
                                ValidateLifetime = true,
                                ValidateIssuerSigningKey = true,
                                ValidIssuer = principalServiceConfiguration.Issuer,
                                ValidAudience = principalServiceConfiguration.Issuer,
                                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(principalServiceConfiguration.SecretKey))
                            };

                            options.EventsType = typeof(ObrorenJwtEvents);
                        })
                        .AddDigest("Digest", options =>
                        {
                            options.Realm = principalServiceConfiguration.Realm;
                            options.NonceSalt = principalServiceConfiguration.NonceSalt;
                            // The configured value is in minutes, so 5 gives nonces that are valid
                            // for five minutes.
                            options.NonceValidDuration = TimeSpan.FromMinutes(principalServiceConfiguration.NonceValidDuration);
                            options.AllowInsecureProtocol = principalServiceConfiguration.AllowInsecureProtocol;

                            options.Events = new DigestAuthenticationEvents
                            {
                                OnAuthenticationFailed = async context => { await Task.Run(() => { }); },
                                OnValidateCredentials = async validateCredentialsContext =>
                                {
                                    try
                                    {
                                        var userInfo = await validateCredentialsContext.UserStore.GetUserAsync(validateCredentialsContext.Username, true);
                                        // The stored value is lowercased before it reaches the
                                        // validator, so stored values that differ only in letter
                                        // case are treated alike.
                                        var storedPassword = await validateCredentialsContext.UserStore.GetStoredPasswordAsync(validateCredentialsContext.Username);

                                        //The validator should be passed because we don't know how the password is saved.
                                        if (validateCredentialsContext.PasswordValidator(storedPassword.ToLowerInvariant()))
                                        {
                                            // The identity's authentication type is the scheme
                                            // name taken from the context.
                                            validateCredentialsContext.Principal = new ClaimsPrincipal(
                                                new ClaimsIdentity(userInfo.Claims(), validateCredentialsContext.Scheme.Name));

                                            //Need for authorize attribute
                                            validateCredentialsContext.HttpContext.User = validateCredentialsContext.Principal;

                                            validateCredentialsContext.Success();

                                            var token = AuthenticationHelper.GenerateJWT(userInfo, principalServiceConfiguration);
                                            var jwt = AuthenticationHelper.JWTAsString(token);
                                            AuthenticationHelper.SetSessionCookie(validateCredentialsContext.Response, jwt, principalServiceConfiguration);
                                        }
                                        else
                                        {
                                            validateCredentialsContext.Fail("obroren user authentication failed.");
                                        }
                                    }
                                    catch (PrincipalServiceException)
                                    {
                                    }

                                    await Task.CompletedTask;
                                }
                            };
                        });

                default:
                    // The message includes the configured value to show which type has no branch.
                    throw new Exception($"Unhandled authentication type.: {principalServiceConfiguration.AuthenticationType}");
            }
        }

        /// <summary>
        /// Encodes the input as UTF-8 and hashes it. Each of the 16 digest bytes then becomes two
        /// lowercase hex digits, giving 32 characters; for example, byte 0x0A appends "0a".
        /// </summary>
        private static string MD5Hash(string input)
        {
            StringBuilder sb = new();
            foreach (byte b in MD5.Create().ComputeHash(new UTF8Encoding().GetBytes(input)))
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The ticket prefix picks the path. "guest-" mints a new token, "sid-" reuses a cached
        /// one, and anything else gets 400. A user is set on the context only in the first two
        /// paths.
        /// </summary>
        private static void LinkAuthenticationSignIn(HttpContext httpContext, string ticketId, PrincipalServiceConfiguration principalServiceConfiguration)
        {
            if (ticketId.StartsWith("guest-"))
            {
                // The whole ticket id, prefix included, becomes the user id and the given name,
                // name and sid claims, with the single role "guests". For example, "guest-42"
                // yields the id "guest-42".
                var userInfo = new UserInfo(ticketId, true, new List<RoleId> { "guests" }, new Dictionary<string, string>
                        {
                            { ClaimTypes.GivenName, ticketId },
                            { ClaimTypes.Name, ticketId},
                            { ClaimTypes.Sid, ticketId}
                        });

                var token = AuthenticationHelper.GenerateJWT(userInfo, principalServiceConfiguration);
                var jwt = AuthenticationHelper.JWTAsString(token);
                AuthenticationHelper.SetSessionCookie(httpContext.Response, jwt, principalServiceConfiguration);

                // The principal is set after the cookie is written. Both link paths use
                // "LinkAuthentication" as the identity type.
                httpContext.User = new ClaimsPrincipal(new ClaimsIdentity(userInfo.Claims(), "LinkAuthentication"));
            }
            else if (ticketId.StartsWith("sid-"))
            {
                // The ticket id is used as a file name in the cache directory, joined with the
                // platform's separator.
                var ticketPath = principalServiceConfiguration.TicketCacheLocation + Path.DirectorySeparatorChar + ticketId;
                // Ids with invalid file-name characters, which include the directory separator,
                // are rejected before File.Exists is reached, so the path cannot leave the cache
                // directory. If the file is absent, no user or status is set.
                if (ticketId.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(ticketPath))
                {
                    // The file holds JWT text. It is parsed only to take its claims, and the same
                    // text is reissued as the session cookie.
                    var jwt = File.ReadAllText(ticketPath);
                    var jwtTokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                    var token = jwtTokenHandler.ReadJwtToken(jwt);

                    AuthenticationHelper.SetSessionCookie(httpContext.Response, jwt, principalServiceConfiguration);

                    httpContext.User = new ClaimsPrincipal(new ClaimsIdentity(token.Claims, "LinkAuthentication"));
                }
            }
            else
            {
                // Only the status and the reason phrase are set here. The response body is left
                // untouched.
                httpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
                var httpResponseFeature = httpContext.Features.Get<IHttpResponseFeature>();
                // The response feature can be absent, so the reason phrase is set only when it
                // exists.
                if (httpResponseFeature != null)
                {
                    httpResponseFeature.ReasonPhrase = "Invaid Link authentication token.";
                }
            }
        }
    }
}
