using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.Authentication.Invoker
{
    /// <summary>
    /// The default scheme is the JWT cookie, so the challenge scheme (Basic or Digest) is invoked here:
    /// it reads the Authorization header of a not yet signed-in request, and it adds its challenge to
    /// every 401 answer. A WebDAV request (not dapi/) of no signed-in user that is refused answers 401,
    /// so WebDAV clients send their credentials.
    /// </summary>
    public class AuthenticationInvoker
    {
        private readonly RequestDelegate _next;

        public AuthenticationInvoker(RequestDelegate next) => _next = next;

        public async Task InvokeAsync(HttpContext context, IAuthenticationSchemeProvider schemes)
        {
            var challengeScheme = await schemes.GetDefaultChallengeSchemeAsync();
            if (context.User?.Identity?.IsAuthenticated != true && context.Request.Headers.ContainsKey("Authorization"))
            {
                var result = await context.AuthenticateAsync(challengeScheme.Name);
                if (result.Succeeded)
                {
                    context.User = result.Principal;
                }
            }

            context.Response.OnStarting(async () =>
            {
                if (context.Response.StatusCode == StatusCodes.Status403Forbidden && context.User?.Identity?.IsAuthenticated != true && !context.Request.Path.StartsWithSegments("/dapi"))
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                if (context.Response.StatusCode == StatusCodes.Status401Unauthorized && !context.Response.Headers.ContainsKey("WWW-Authenticate"))
                {
                    await context.ChallengeAsync(challengeScheme.Name);
                }
            });

            // Store refusals thrown while a listing is enumerated (after the action returned) keep their status.
            try { await _next(context); }
            catch (PrincipalServiceException pex) when (!context.Response.HasStarted) { context.Response.StatusCode = (int)pex.HttpStatusCode; }
        }
    }
}
