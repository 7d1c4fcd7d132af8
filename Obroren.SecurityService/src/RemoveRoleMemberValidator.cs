/*
 * Gates removing a member from a role: a guest caller gets 401 Unauthorized, and a signed-in
 * caller who fails the admin predicate gets 403 Forbidden.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class RemoveRoleMemberValidator : ISecurityValidator
    {
        UserAction ISecurityValidator.UserAction => UserAction.RemoveRoleMember;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            // The guest test runs first, so a guest is never passed to the predicate and always
            // gets 401 here.
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanUpdateRoles);
        }
    }
}
