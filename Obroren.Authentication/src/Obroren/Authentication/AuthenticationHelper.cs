/*
 * Creates HMAC-SHA256 signed JWTs from a user's id and claims, turns them into compact strings,
 * and stores them in an HttpOnly response cookie. The cookie name comes from configuration.
 * Callers such as the token refresh in ObrorenJwtEvents call GenerateJWT, then JWTAsString, then
 * SetSessionCookie.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Obroren.Authentication
{
    public static class AuthenticationHelper
    {
        /// <summary>
        /// The cast truncates toward zero, so 1970-01-01 00:01:30.9 UTC gives 90.
        /// </summary>
        private static long ConvertToEpochValue(DateTime utcDateValue)
        {
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(utcDateValue - unixEpoch).TotalSeconds;
        }

        public static JwtSecurityToken GenerateJWT(IUserInfo userInfo, PrincipalServiceConfiguration principalServiceConfiguration)
        {
            // The configured secret string is UTF-8 encoded to form the symmetric key, so a
            // validator needs the same secret to verify the signature.
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(principalServiceConfiguration.SecretKey)),
                                                     SecurityAlgorithms.HmacSha256);

            // The subject claim holds the user id, and jti is a new GUID, so each issued token
            // gets a distinct id even for the same user.
            var claims = new List<Claim>()
            {
                new Claim(JwtRegisteredClaimNames.Sub, userInfo.UserId().ToString()),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
            };

            // User claims are appended after sub and jti and are not checked for duplicates.
            claims.AddRange(userInfo.Claims());

            var now = DateTime.Now;

            // Issuer is used as both issuer and audience. With TokenExpirationInMinutes set to 60,
            // the token is valid for one hour from now.
            return new JwtSecurityToken(principalServiceConfiguration.Issuer,
                                        principalServiceConfiguration.Issuer,
                                        claims,
                                        now,
                                        now.AddMinutes(principalServiceConfiguration.TokenExpirationInMinutes),
                                        credentials);
        }

        public static string JWTAsString(JwtSecurityToken token)
        {
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public static void SetSessionCookie(HttpResponse httpResponse, string jwt, PrincipalServiceConfiguration principalServiceConfiguration)
        {
            // HttpOnly keeps the cookie away from page scripts. Secure is set only when the
            // current request arrived over HTTPS.
            var option = new CookieOptions
            {
                HttpOnly = true,
                SameSite = SameSiteMode.Lax,
                Secure = httpResponse.HttpContext.Request.IsHttps
            };

            httpResponse.Cookies.Append(principalServiceConfiguration.CookieName, jwt, option);
        }
    }
}
