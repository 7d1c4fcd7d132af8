/*
 * A validator is tied to one action and receives a callback matching HasAdministrativeRole.
 */
namespace Obroren.PrincipalService.Abstractions;

using Obroren.Types;

public interface IAuthorizationValidator
{
    PrincipalServiceAction UserAction { get; }
    void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole);
}
