using System;
using System.Threading.Tasks;

namespace Obroren.Authentication.Digest
{
    /// <summary>
    /// Specifies events which the <see cref="DigestAuthenticationHandler"/> invokes to enable developer control over the authentication process.
    /// </summary>
    public class DigestAuthenticationEvents
    {
        /// <summary>
        /// Gets or sets the function that is invoked when the AuthenticationFailed method is invoked.
        /// </summary>
        public Func<AuthenticationFailedContext, Task> OnAuthenticationFailed { get; set; } = context => Task.CompletedTask;

        /// <summary>
        /// Gets or sets the function that is invoked when the ValidateCredentials method is invoked.
        /// </summary>
        public Func<ValidateCredentialsContext, Task> OnValidateCredentials { get; set; } = context => Task.CompletedTask;

        /// <summary>
        /// Invoked if exceptions are thrown during request processing.
        /// </summary>
        public virtual Task AuthenticationFailed(AuthenticationFailedContext authenticationFailedContext) => OnAuthenticationFailed(authenticationFailedContext);

        /// <summary>
        /// Invoked when processing request.
        /// </summary>
        public virtual Task ValidateCredentials(ValidateCredentialsContext validateCredentialsContext) => OnValidateCredentials(validateCredentialsContext);
    }
}
