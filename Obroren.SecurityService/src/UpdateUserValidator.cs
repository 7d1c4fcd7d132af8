/*
 * Limits user updates to administrators. Returning normally allows the update, while a thrown
 * ObrorenException carries the HTTP status and error code back out of CheckRoleForAction.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class UpdateUserValidator : ISecurityValidator
    {
        /// <summary>
        /// Explicit implementation, so Security sees this only through the base interface's int
        /// cast.
        /// </summary>
        UserAction ISecurityValidator.UserAction => UserAction.UpdateUser;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            // Guests are rejected with 401 before hasAdministrativeRole is called; signed-in
            // callers lacking administrator rights are rejected with 403.
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.AdminFunctionWarning);
        }
    }
}
