/*
 * Lets any authenticated caller list users; an anonymous caller gets a 401 exception, and
 * hasAdministrativeRole is never called, so admin status has no bearing.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class ListUsersValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.ListUsers;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
		}
	}
}
