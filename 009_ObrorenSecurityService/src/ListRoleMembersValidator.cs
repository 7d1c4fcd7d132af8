using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using System;
using System.Net;
using ObrorenResources = Obroren.Base.Properties.Resources;

namespace Obroren.SecurityService {
    internal class ListRoleMembersValidator : ISecurityValidator
    {
        public UserAction UserAction => UserAction.ListRoleMembers;

        public void Invoke(UserInfo user, Func<UserInfo, bool> hasAdministrativeRole)
        {
            // Listing role members needs only a signed-in caller; hasAdministrativeRole is
            // ignored, so any non-guest passes.
            if (user.IsGuest())
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.NoError, ObrorenResources.AccessForbiddenForListingResource);
        }
    }
}
