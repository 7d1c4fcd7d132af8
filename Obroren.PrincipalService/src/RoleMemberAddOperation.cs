/*
 * Adds a user to a role when a document is put into a role container. The document name becomes
 * the user id, and the content, temp file path, overwrite flag and description are not used. Both
 * interface overloads route to AddMember, which checks the container's place in the tree before
 * calling the role store with the current user.
 */
namespace Obroren.PrincipalService;

using Abstractions;

using Common;
using Base;
using Base.Interfaces;

public class RoleMemberAddOperation : IPutNewOperation
{
    private readonly IRoleStore roleStore;
    public RoleMemberAddOperation(IRoleStore roleStore)
    {
        this.roleStore = roleStore;
    }

    void IPutNewOperation.Run(UserInfo currentUser, IContainer parentResource, byte[] fileContent, string documentName, bool overWrite, string desc)
    {
        AddMember(currentUser, parentResource, documentName);
    }

    void IPutNewOperation.Run(UserInfo currentUser, IContainer parentResource, string tempFilefullPath, string documentName, bool overWrite, string desc)
    {
        AddMember(currentUser, parentResource, documentName);
    }

    private void AddMember(UserInfo currentUser, IContainer role, string userName)
    {
        // An item put directly in the roles root fails with PreconditionFailed. Any container that
        // is not one level below the root fails with NotFound, so only role containers reach the
        // store.
        if (role.Path == Constants.RootContainers.Roles)
            throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, Obroren.Base.Properties.Resources.FolderDoesNorAcceptItem);
        if (role.Path.ParentPath() != Constants.RootContainers.Roles)
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);

        roleStore.AddMember(currentUser, new RoleId(role.Path.ResourceName()), new UserId(userName));
    }
}
