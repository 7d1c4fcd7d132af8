/*
 * Lets any authenticated caller list role members; the admin predicate is accepted to fit the
 * shared validator signature but never invoked, so non-admins pass.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class ListRoleMembersValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.ListRoleMembers;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
		}
	}
}
