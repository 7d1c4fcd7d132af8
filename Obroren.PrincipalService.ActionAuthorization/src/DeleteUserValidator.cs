/*
 * Guards user deletion with two ordered checks: failed authentication yields 401, then a failed
 * admin predicate yields 403; neither check changes any state.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class DeleteUserValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.DeleteUser;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
			// Runs only for a caller already confirmed authenticated, so the predicate never sees
			// an anonymous user.
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.OnlyAdminCanDeleteRoles);
			}
		}
	}
}
