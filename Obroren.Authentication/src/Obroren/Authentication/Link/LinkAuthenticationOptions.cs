/*
 * Signs a request in from a ticket in the query string. The middleware reads the "ticket"
 * parameter and hands it to the SignIn callback registered in DI as LinkAuthenticationOptions.
 * Requests without a ticket pass straight on; if SignIn set status 400, the pipeline stops there.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Obroren.Authentication.Link
{
    /// <summary>
    /// Sign-in by a ticket carried in the link (query "ticket": "sid-…" from dapi/users/GetSession, or "guest-…").
    /// </summary>
    public class LinkAuthenticationOptions
    {
        public const string TicketParameterName = "ticket";

        public LinkAuthenticationOptions(Action<HttpContext, string> signIn) => SignIn = signIn;

        public Action<HttpContext, string> SignIn { get; }
    }

    public static class LinkAuthenticationAppBuilderExtensions
    {
        public static IApplicationBuilder UseLinkAuthentication(this IApplicationBuilder builder)
            => builder.Use(async (context, next) =>
            {
                string ticketId = context.Request.Query[LinkAuthenticationOptions.TicketParameterName];
                if (!string.IsNullOrEmpty(ticketId))
                {
                    // GetRequiredService throws when no LinkAuthenticationOptions is registered,
                    // but only requests carrying a ticket reach this call.
                    context.RequestServices.GetRequiredService<LinkAuthenticationOptions>().SignIn(context, ticketId);
                    // an invalid ticket has been answered with 400
                    if (context.Response.StatusCode == StatusCodes.Status400BadRequest)
                    {
                        return;
                    }
                }
                await next();
            });
    }
}
