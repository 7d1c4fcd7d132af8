/*
 * Lists what lies under the roles tree. At the roles root, the role store's role names for the
 * current user become one sub-container each. Under a role container, the role's members become
 * one entry each, named by user id. GetSubResources picks between the two by path. Any other path
 * raises a NotFound ObrorenException.
 */
namespace Obroren.PrincipalService;

using System.Collections.Generic;
using System.Linq;
using Common;
using Base;
using Base.Interfaces;

public class GetRolesOperation : IGetSubResourcesOperation
{
    private readonly IRoleStore roleStore;

    public GetRolesOperation(IRoleStore roleStore)
    {

        this.roleStore = roleStore;
    }

    public IEnumerable<ContainerPath> GetSubContainers(UserInfo currentUser, ContainerPath containerPath)
    {
        if (containerPath == Constants.RootContainers.Roles)
            return roleStore.GetRoles(currentUser).Select(roleName => Constants.RootContainers.Roles.AppendCollectionName(roleName));
        else
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
    }

    public IEnumerable<EntryPath> GetSubEntries(UserInfo currentUser, ContainerPath containerPath)
    {
        if (containerPath == Constants.RootContainers.Roles)
            return new List<EntryPath>();
        else if (containerPath.ParentPath() == Constants.RootContainers.Roles)
            return roleStore.GetMembers(new RoleId(containerPath.ResourceName())).Select(userInfo => containerPath.AppendEntryName(userInfo.UserId));
        else
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
    }

    public IEnumerable<ResourcePath> GetSubResources(UserInfo currentUser, ContainerPath containerPath)
    {
        if (containerPath == Constants.RootContainers.Roles)
            return GetSubContainers(currentUser, containerPath);
        else
            return GetSubEntries(currentUser, containerPath);
    }
}
