/*
 * Gates SetUserProfile requests. Unauthenticated callers get 401, and signed-in callers the
 * delegate does not treat as administrative get 403.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class SetUserProfileValidator : IAuthorizationValidator
	{
		public PrincipalServiceAction UserAction => PrincipalServiceAction.SetUserProfile;
		/// <summary>
		/// Returning without throwing is the only signal of success.
		/// </summary>
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if(!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.AuthorizationRequired);
			}
			// Any non-administrator is forbidden here, including a signed-in user updating their
			// own profile.
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.AdminFunctionWarning);
			}
		}
	}
}
