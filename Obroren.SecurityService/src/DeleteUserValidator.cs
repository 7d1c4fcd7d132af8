/*
 * Gates deleting a user: a guest caller is rejected with 401 Unauthorized, and a signed-in caller
 * who fails the admin predicate is rejected with 403 Forbidden.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class DeleteUserValidator : ISecurityValidator
    {
        UserAction ISecurityValidator.UserAction => UserAction.DeleteUser;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            // Reached only by non-guests; a true result from the predicate lets the method return
            // and the action go ahead.
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanDeleteRoles);
        }
    }
}
