/*
 * Deletes from the roles tree through the role store, passing the current user along. A collection
 * path one level below the roles root removes that role, and an entry path removes one user from
 * one role. The roles root itself, and any deeper or unrelated collection path, raise NotFound.
 */
namespace Obroren.PrincipalService;

using System;
using Common;
using Base;
using Base.Interfaces;

public class RoleDeleteOperation : IDeleteOperation
{
    private readonly IRoleStore roleStore;

    public RoleDeleteOperation(IRoleStore roleStore)
    {
        this.roleStore = roleStore;
    }

    public void Run(UserInfo currentUser, ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath())
        {
            if (resourcePath == Constants.RootContainers.Roles)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RootFolderCannotbeDeleted);
            if (resourcePath.ParentPath() == Constants.RootContainers.Roles)
                roleStore.Delete(currentUser, new RoleId(resourcePath.ResourceName()));
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
        }
        else
        {
            // Empty segments are dropped, so leading, trailing or doubled slashes don't count;
            // "/r/editors/u1" gives role "editors" and user "u1". Only the segment count is
            // checked; the first segment is not read.
            var parts = resourcePath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.DocumentNotFound);
            var roleId = new RoleId(parts[1]);
            var userId = new UserId(parts[2]);
            roleStore.RemoveMember(currentUser, roleId, userId);
        }
    }
}
