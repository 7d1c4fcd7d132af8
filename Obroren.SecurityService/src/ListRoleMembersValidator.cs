/*
 * Gates listing a role's members: only guests are turned away, with 401 Unauthorized, and every
 * signed-in caller passes.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class ListRoleMembersValidator : ISecurityValidator
    {
        public UserAction UserAction => UserAction.ListRoleMembers;

        /// <summary>
        /// The admin predicate is accepted to match ISecurityValidator but is never called here.
        /// </summary>
        public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AccessForbiddenForListingResource);
        }
    }
}
