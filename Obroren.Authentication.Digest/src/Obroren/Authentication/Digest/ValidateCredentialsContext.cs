/*
 * Passes a digest login attempt to the ValidateCredentials event. It carries the username from the
 * header, the user store, and a callback that takes the stored password or a 32-character HA1 and
 * reports whether the client's response matches. The event sets Result and Principal, which the
 * handler turns into a ticket.
 */
using Obroren.PrincipalService.Abstractions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;

namespace Obroren.Authentication.Digest
{
    public class ValidateCredentialsContext : ResultContext<DigestAuthenticationOptions>
    {
        private readonly IUserStore userStore;

        public ValidateCredentialsContext(
            HttpContext context,
            AuthenticationScheme scheme,
            DigestAuthenticationOptions options,
            IUserStore userStore,
            string userName,
            Func<string, bool> passwordValidator) : base(context, scheme, options)
        {
            this.userStore = userStore;

            Username = userName;
            PasswordValidator = passwordValidator;
        }

        public IUserStore UserStore => this.userStore;

        public string Username { get; init; }
        /// <summary>
        /// Settable, so an event handler can replace the digest check with its own function before
        /// calling it.
        /// </summary>
        public Func<string, bool> PasswordValidator { get; set; }
    }
}
