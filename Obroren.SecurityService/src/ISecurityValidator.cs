/*
 * A typed validator contract whose default members adapt it to the int-based base interface, so
 * Security can store and call it as Obroren.Base.ISecurityValidator.
 */
using Obroren.Base;
using Obroren.Types;
using System;
using Obroren.Abstractions;

namespace Obroren.SecurityService
{
    /// <summary>
    /// Invoke denies by throwing; returning normally allows the action.
    /// </summary>
    public interface ISecurityValidator : Obroren.Base.ISecurityValidator
    {
        new UserAction UserAction { get; }
        new void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole);

        /// <summary>
        /// The cast keeps the enum and int values equal for CheckRoleForAction's comparison.
        /// </summary>
        int Obroren.Base.ISecurityValidator.UserAction => (int)UserAction;
        void Obroren.Base.ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole) => Invoke(user, hasAdministrativeRole);
    }
}
