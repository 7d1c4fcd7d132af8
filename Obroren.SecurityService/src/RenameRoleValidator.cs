/*
 * Gates renaming a role: a guest caller is rejected with 401 Unauthorized, and a signed-in caller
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
    internal class RenameRoleValidator : ISecurityValidator
        {
            UserAction ISecurityValidator.UserAction => UserAction.RenameRole;

            void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
            {
                // Both failures carry AppErrorCode.AccessDeniedError and the same update-roles
                // message, so callers can tell them apart only by the 401 or 403 status.
                if (user.IsGuest())
                    throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanUpdateRoles);
                if (!hasAdministrativeRole(user))
                    throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanUpdateRoles);
            }
        }
    }
