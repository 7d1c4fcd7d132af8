/*
 * Authorization contract: exposes the admin account and role ids, tests a user for the admin role,
 * checks a user against an action, and registers validators.
 */
namespace Obroren.PrincipalService.Abstractions;

using Obroren.Types;

public interface IActionAuthorization
{
    UserId AdminAccountName { get; }
    RoleId AdminRoleName { get; }
    bool HasAdministrativeRole (IUserInfo userInfo);
    void CheckRoleForAction(PrincipalServiceAction actionType, IUserInfo userInfo);
    void AddValidator(IAuthorizationValidator validator);
}
