/*
 * Guards role deletion: 401 for an unauthenticated caller, 403 for an authenticated caller the
 * admin predicate rejects, and no effect otherwise.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class DeleteRoleValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.DeleteRole;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
			// Returning without an exception is the only signal that deletion may proceed.
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.OnlyAdminCanDeleteRoles);
			}
		}
	}
}
