/*
 * Extends JWT bearer authentication in two ways: the token is read from a configured cookie, and
 * tokens past a renewal age are reissued. On renewal, the user is reloaded from the user store. A
 * new token is then built and written back as the session cookie through AuthenticationHelper, and
 * it replaces the token on the validation context. If the store reports the user as not found,
 * authentication fails.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Obroren.Authentication
{
    public class ObrorenJwtEvents : JwtBearerEvents
    {
        private readonly PrincipalServiceConfiguration _principalServiceConfiguration;
        private readonly ILogger _logger;
        private readonly IUserStore _userStore;

        public ObrorenJwtEvents(IOptions<PrincipalServiceConfiguration> principalServiceConfiguration,
            ILogger logger,
            IUserStore userStore)
        {
            _principalServiceConfiguration = principalServiceConfiguration.Value;
            _logger = logger;
            _userStore = userStore;
        }

        public override Task MessageReceived(MessageReceivedContext context)
        {
            // A non-empty cookie overrides any other token source. Otherwise Token stays unset and
            // the bearer handler uses its default source, the Authorization header.
            string jwt = context.Request.Cookies[_principalServiceConfiguration.CookieName];
            if (!string.IsNullOrEmpty(jwt))
            {
                context.Token = jwt;
            }

            return Task.CompletedTask;
        }

        public override async Task TokenValidated(TokenValidatedContext tokenValidatedContext)
        {
            // Age is measured from the token's ValidFrom. With RenewTokenInEveryMinutes set to 10,
            // a token issued 12 minutes ago is renewed, while one issued 5 minutes ago is left
            // unchanged. Claims are read from Principal, so it must not be null.
            if ((DateTime.UtcNow - tokenValidatedContext.SecurityToken.ValidFrom).TotalMinutes >= _principalServiceConfiguration.RenewTokenInEveryMinutes &&
                tokenValidatedContext.Principal != null)
            {
                var oldUserInfo = UserInfo.CreateFromClaimsPrincipal(tokenValidatedContext.Principal);
                try
                {
                    // The user is reloaded from the store so that changed claims are picked up in
                    // the new token.
                    var newUserInfo = await _userStore.GetUserAsync(oldUserInfo.UserId(), true);

                    var newtoken = AuthenticationHelper.GenerateJWT(newUserInfo, _principalServiceConfiguration);
                    var jwt = AuthenticationHelper.JWTAsString(newtoken);
                    AuthenticationHelper.SetSessionCookie(tokenValidatedContext.Response, jwt, _principalServiceConfiguration);

                    // Only the security token is replaced; the Principal built from the original
                    // token is not changed.
                    tokenValidatedContext.SecurityToken = newtoken;
                    _logger.LogDebug($"JWT=> the token refreshed for '{newUserInfo.UserId()}'");
                }
                catch (PrincipalServiceException ex)
                {
                    // Only NotFound fails the request; other statuses leave the original validated
                    // token in effect.
                    if (ex.HttpStatusCode == HttpStatusCode.NotFound)
                    {
                        // if user does not exsit in user store then fail authentication
                        tokenValidatedContext.Fail(ex.Message);

                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
