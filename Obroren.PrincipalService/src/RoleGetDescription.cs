/*
 * Supplies descriptions for role resources, and every description is an empty string. The roles
 * root and each role container return one without consulting the store. A member entry returns one
 * only if the role store reports that membership. Failures are thrown, not returned as a Left
 * value; the string converts implicitly to a Right.
 */
namespace Obroren.PrincipalService;

using System;
using Base;
using Base.Interfaces;
using LanguageExt;
using Obroren.Common;

public class RoleGetDescription : IGetDescriptionOperation
{
    private readonly IRoleStore roleStore;
    public RoleGetDescription(IRoleStore roleStore)
    {

        this.roleStore = roleStore;
    }

    Either<ObrorenException, string> IGetDescriptionOperation.Run(UserInfo currentUser, Common.ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath())
        {
            if (resourcePath == Constants.RootContainers.Roles)
                return string.Empty;
            if (resourcePath.ParentPath() == Constants.RootContainers.Roles)
                return string.Empty;
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
        }
        else
        {
            var parts = resourcePath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
            var roleId = new RoleId(parts[1]);
            var userId = new UserId(parts[2]);
            // Role containers are not looked up in the store, but member entries are. An unknown
            // member gives MemberNotFound, while an entry path without exactly three segments
            // gives RoleNotFound.
            if (roleStore.MemberExists(roleId, userId))
                return string.Empty;
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.MemberNotFound);
        }
    }
}
