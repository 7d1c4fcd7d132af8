/*
 * Gates the add-new-role action: a guest caller is rejected with 401 Unauthorized, and any other
 * caller for whom the supplied admin predicate returns false gets 403 Forbidden.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class AddNewRoleValidator : ISecurityValidator
    {
        UserAction ISecurityValidator.UserAction => UserAction.AddNewRole;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            // When run through Security.CheckRoleForAction the predicate is HasAdministrativeRole,
            // and it is only reached once the guest check has passed.
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanAddRoles);
        }
    }
}
