/*
 * Gates deleting a role: a guest caller is rejected with 401 Unauthorized, and a signed-in caller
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
    internal class DeleteRoleValidator : ISecurityValidator
    {
        UserAction ISecurityValidator.UserAction => UserAction.DeleteRole;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            // The predicate is called only for non-guests, so the admin test never has to handle
            // the guest principal.
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanDeleteRoles);
        }
    }
}
