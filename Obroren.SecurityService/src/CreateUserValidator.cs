/*
 * Denies user creation to anyone but an administrator. Security registers an instance by default,
 * and CheckRoleForAction runs Invoke whenever the requested action is CreateUser.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class CreateUserValidator : ISecurityValidator
    {
        /// <summary>
        /// Security compares the base interface's int form of this value, so this enum member
        /// decides which requests reach Invoke.
        /// </summary>
        UserAction ISecurityValidator.UserAction => UserAction.CreateUser;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            // Guests get 401 before the administrator check, so hasAdministrativeRole runs only
            // for signed-in callers; those without administrator rights get 403.
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AccessForbiddenForListingResource);
            // Through Security this delegate is HasAdministrativeRole, which also passes the
            // built-in administrator account even outside the administrators role.
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.AdminFunctionWarning);
        }
    }
}
