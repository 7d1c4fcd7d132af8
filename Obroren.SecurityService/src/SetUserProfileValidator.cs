/*
 * Gates setting a user profile: a guest caller is rejected with 401 Unauthorized, and a signed-in
 * caller who fails the admin predicate is rejected with 403 Forbidden.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class SetUserProfileValidator : ISecurityValidator
        {
            UserAction ISecurityValidator.UserAction => UserAction.SetUserProfile;

            void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
                if (user.IsGuest())
                    throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
                // Only administrators pass; a signed-in caller without the admin account name or
                // role gets 403 here.
                if (!hasAdministrativeRole(user))
                    throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.AdminFunctionWarning);
            }
        }
    }
