/*
 * Answers owner queries for the roles tree. Collection paths are accepted at the roles root or one
 * level below it without a store lookup. Entry paths are accepted only when the role store
 * confirms the membership, and anything else is reported as a NotFound error.
 */
namespace Obroren.PrincipalService;

using System;
using LanguageExt;

using Common;
using Base;
using Base.Interfaces;

public class RoleGetOwner : IGetOwnerOperation
{
    private readonly IRoleStore roleStore;
    public RoleGetOwner(IRoleStore roleStore)
    {
        this.roleStore = roleStore;
    }

    /// <summary>
    /// No resource in the roles tree has an owner, so valid paths yield a UserId with an empty
    /// value. ObrorenExceptions raised in the body become a Left value instead of escaping.
    /// </summary>
    public Either<ObrorenException, UserId> Run(UserInfo currentUser, ResourcePath resourcePath)
    {
        try
        {
            if (resourcePath.IsCollectionPath())
            {
                if (resourcePath == Constants.RootContainers.Roles)
                    return new UserId(string.Empty);
                if (resourcePath.ParentPath() == Constants.RootContainers.Roles)
                    return new UserId(string.Empty);
                else
                    throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
            }
            else
            {
                // Three segments are required after dropping empty ones, and fewer or more give
                // RoleNotFound. A well-formed path naming a non-member gives MemberNotFound. Both
                // are returned as Left by the catch below.
                var parts = resourcePath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                    throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
                var roleId = new RoleId(parts[1]);
                var userId = new UserId(parts[2]);
                if (roleStore.MemberExists(roleId, userId))
                    return new UserId(string.Empty);
                else
                    throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.MemberNotFound);
            }
        }
        catch (ObrorenException e)
        {
            return e;
        }
    }
}
