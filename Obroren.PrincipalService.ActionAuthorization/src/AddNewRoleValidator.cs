/*
 * Allows the AddNewRole action only for an authenticated caller who also passes the admin
 * predicate handed to Invoke; any failure throws.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class AddNewRoleValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.AddNewRole;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			// Checked first, so an anonymous caller gets 401 rather than 403.
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.OnlyAdminCanAddRoles);
			}
		}
	}
}
