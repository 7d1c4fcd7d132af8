/*
 * Allows adding a role member only for an authenticated caller who also passes the supplied admin
 * check; returning without an exception means the action is permitted.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class AddRoleMemberValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.AddRoleMember;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
			// When reached through CheckRoleForAction, this predicate is
			// PrincipalServiceSecurity.HasAdministrativeRole.
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.OnlyAdminCanUpdateRoles);
			}			
		}
	}
}
