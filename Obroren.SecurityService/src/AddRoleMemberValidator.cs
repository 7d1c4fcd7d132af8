/*
 * Gates adding a member to a role: a guest caller fails with 401 Unauthorized, and a signed-in
 * caller who fails the admin predicate fails with 403 Forbidden.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class AddRoleMemberValidator : ISecurityValidator
    {
        UserAction ISecurityValidator.UserAction => UserAction.AddRoleMember;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            // The guest check comes first, so a guest gets 401 rather than 403 whatever the
            // predicate would return.
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanUpdateRoles);
        }
    }
}
