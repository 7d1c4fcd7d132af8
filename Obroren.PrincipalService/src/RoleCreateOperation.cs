/*
 * Creates a role as a new collection, allowed only directly under the roles root. Any other parent
 * path is refused with Forbidden before the role store is touched. The new collection name becomes
 * the role id, and the current user is passed to the store.
 */
namespace Obroren.PrincipalService;

using Common;
using Base;
using Base.Interfaces;

public class RoleCreateOperation : ICreateCollectionOperation
{

    private readonly IRoleStore roleStore;
    public RoleCreateOperation(IRoleStore roleStore)
    {

        this.roleStore = roleStore;
    }

    public void Run(UserInfo currentUser, ContainerPath parentPath, string newCollectionName)
    {
        if (parentPath != Constants.RootContainers.Roles)
            throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, Obroren.Base.Properties.Resources.AccessForbiddenForCreatingFolder);
        roleStore.AddRole(currentUser, new RoleId(newCollectionName));
    }
}
