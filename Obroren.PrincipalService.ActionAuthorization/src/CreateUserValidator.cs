/*
 * Permits user creation only when the caller is authenticated and the supplied admin predicate
 * returns true, otherwise throwing a PrincipalServiceException carrying 401 or 403.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class CreateUserValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.CreateUser;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
			// Reached only for authenticated callers.
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.AdminFunctionWarning);
			}
		}
	}
}
