/*
 * Gates listing users: only a guest caller is rejected, with 401 Unauthorized, and every signed-in
 * caller passes.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Net;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class ListUsersValidator : ISecurityValidator
    {
        public UserAction UserAction => UserAction.ListUsers;

        /// <summary>
        /// The admin predicate is part of the ISecurityValidator signature and is ignored here.
        /// </summary>
        public void Invoke(IUserInfo user, Func<IUserInfo, bool> hasAdministrativeRole)
        {
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AccessForbiddenForListingResource);
        }
    }
}
