/*
 * Restricts changing application settings to administrators. Security registers an instance by
 * default and calls Invoke only for the SetApplicationSetting action, passing its
 * HasAdministrativeRole method.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using Obroren.Abstractions;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class SetApplicationSettingValidator : ISecurityValidator
    {
        /// <summary>
        /// Reached through the base interface as an int cast, which CheckRoleForAction compares
        /// with the requested action.
        /// </summary>
        UserAction ISecurityValidator.UserAction => UserAction.SetApplicationSetting;

        void ISecurityValidator.Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            // Changing application settings: the guest check runs first and yields 401; a
            // signed-in caller without administrator rights then gets 403.
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AuthorizationRequired);
            // A true result also comes from matching the built-in administrator account name.
            if (!hasAdministrativeRole(user))
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.AccessDeniedError, ObrorenResources.OnlyAdminCanChangeAppSettings);
        }
    }
}
