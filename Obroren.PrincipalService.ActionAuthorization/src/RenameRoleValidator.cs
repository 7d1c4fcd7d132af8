using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Net;

namespace Obroren.PrincipalService.ActionAuthorization
{
	internal class RenameRoleValidator : IAuthorizationValidator
	{
		/// <summary>
		/// Runs for RenameRole; CheckRoleForAction picks validators by this value alone,
		/// not by class name.
		/// </summary>
		public PrincipalServiceAction UserAction => PrincipalServiceAction.RenameRole;
		public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
		{
			if (!user.IsAuthenticated())
			{
				throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Resources.OnlyAdminCanUpdateRoles);
			}
			if (!hasAdministrativeRole(user))
			{
				throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.OnlyAdminCanUpdateRoles);
			}
		}
	}
}
