/*
 * Holds the two hooks the Basic handler raises: credential validation once a header is decoded,
 * and failure once an exception is caught. Each hook is a delegate property that does nothing by
 * default, so an unset hook leaves the context's Result null. The virtual methods only forward to
 * the delegates, so they can also be overridden in a subclass.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.Authentication.Basic
{
    /// <summary>
    /// Events the <see cref="BasicAuthenticationHandler"/> invokes, as in the Digest scheme.
    /// </summary>
    public class BasicAuthenticationEvents
    {
        public Func<AuthenticationFailedContext, Task> OnAuthenticationFailed { get; set; } = context => Task.CompletedTask;
        /// <summary>
        /// The assigned delegate decides the outcome by setting context.Result, for example through
        /// Success or Fail; leaving it null makes the handler return NoResult.
        /// </summary>
        public Func<ValidateCredentialsContext, Task> OnValidateCredentials { get; set; } = context => Task.CompletedTask;
        public virtual Task AuthenticationFailed(AuthenticationFailedContext context) => OnAuthenticationFailed(context);
        public virtual Task ValidateCredentials(ValidateCredentialsContext context) => OnValidateCredentials(context);
    }

    public class AuthenticationFailedContext : ResultContext<BasicAuthenticationOptions>
    {
        public AuthenticationFailedContext(HttpContext context, AuthenticationScheme scheme, BasicAuthenticationOptions options, Exception exception)
            : base(context, scheme, options) => Exception = exception;

        public Exception Exception { get; set; }
    }

    public class ValidateCredentialsContext : ResultContext<BasicAuthenticationOptions>
    {
        public ValidateCredentialsContext(HttpContext context, AuthenticationScheme scheme, BasicAuthenticationOptions options,
            IUserStore userStore, string userName, string password) : base(context, scheme, options)
        {
            UserStore = userStore;
            Username = userName;
            Password = password;
        }

        public IUserStore UserStore { get; }
        /// <summary>
        /// Username is the decoded text before the first colon and Password is everything after it,
        /// so a password may itself contain colons.
        /// </summary>
        public string Username { get; init; }
        public string Password { get; init; }
    }
}
