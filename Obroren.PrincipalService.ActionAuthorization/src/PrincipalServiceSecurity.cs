/*
 * Authorizes principal-service actions: the constructor reads the admin account and role from
 * configuration and registers the built-in validators, then CheckRoleForAction runs those matching
 * an action, passing HasAdministrativeRole as their admin test. Denial surfaces as a validator's
 * exception; permission simply returns.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Options;

namespace Obroren.PrincipalService.ActionAuthorization
{
	public class PrincipalServiceSecurity : IActionAuthorization
	{
		private readonly List<IAuthorizationValidator> _validators;
		private readonly PrincipalServiceConfiguration _principalServiceConfiguration;
		private readonly UserId _adminAccountName;
		private readonly RoleId _adminRoleName;

		public PrincipalServiceSecurity
		(
			IOptions<PrincipalServiceConfiguration> principalServiceConfiguration
		)
		{
			_validators = new List<IAuthorizationValidator>();
			_adminAccountName = principalServiceConfiguration.Value.AdminAccountName!;
			_adminRoleName = principalServiceConfiguration.Value.AdminRoleName!;
			_principalServiceConfiguration = principalServiceConfiguration.Value;

			AddValidator(new SetUserProfileValidator());
			AddValidator(new DeleteUserValidator());
			AddValidator(new ListUsersValidator());
			AddValidator(new CreateUserValidator());
			AddValidator(new ListRoleMembersValidator());
			AddValidator(new ListRolesValidator());
			AddValidator(new DeleteRoleValidator());
			AddValidator(new AddNewRoleValidator());
			AddValidator(new RenameRoleValidator());
			AddValidator(new AddRoleMemberValidator());
			AddValidator(new RemoveRoleMemberValidator());
		}

		public UserId AdminAccountName => _adminAccountName;

		public RoleId AdminRoleName => _adminRoleName;

		public void AddValidator(IAuthorizationValidator validator) => _validators.Add(validator);

		public void CheckRoleForAction(PrincipalServiceAction actionType, IUserInfo userInfo)
		{
			// Every validator whose UserAction matches runs in registration order, so one added
			// later through AddValidator runs after the built-in one; an action with no matching
			// validator passes unchecked.
			foreach (var validator in _validators)
			{
				if (validator.UserAction == actionType)
				{
					validator.Invoke(userInfo, HasAdministrativeRole);
				}
			}
		}

		public bool HasAdministrativeRole(IUserInfo user)
		{
			// True for the configured admin account by identity or for any member of the
			// configured admin role; the role lookup is skipped when the identity matches.
			return user.UserId().Equals(_adminAccountName) || user.IsInRole(_adminRoleName);
		}
	}
}
