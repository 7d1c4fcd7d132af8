using Obroren.Base;
using System;
using Obroren.Abstractions;

namespace Obroren.SecurityService
{
    /// <summary>
    /// Invoke denies by throwing; returning normally allows the action.
    /// </summary>
    public interface ISecurityValidator
    {
        UserAction UserAction { get; }
        void Invoke(UserInfo user, Func<UserInfo, bool> hasAdministrativeRole);
    }
}
