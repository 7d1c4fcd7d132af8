/*
 * Answers whether a path names something in the roles tree. The roles root always exists, a role
 * container exists if the role store knows that role, and an entry exists if its user is a member
 * of its role. Every overload ends in Run(ResourcePath). The IResourcePath overload first reshapes
 * the path by its trailing slash to fit the requested item type.
 */
namespace Obroren.PrincipalService;

using System;

using Common;
using Base;
using Base.Interfaces;
using Abstractions;

public class RoleExistsOpration : IResourceExistsOperation
{

    private readonly IRoleStore roleStore;

    public RoleExistsOpration(IRoleStore roleStore)
    {
        this.roleStore = roleStore;
    }

    public bool Run(UserInfo currentUser, IResourcePath resourcePath, ItemType checkType)
    {
        // Appends a slash to an entry-shaped path so it is checked as a container, e.g.
        // "/r/editors" becomes "/r/editors/".
        bool CheckAsContainer()
        {
            if (resourcePath.IsCollectionPath)
                return Run(new ContainerPath(resourcePath.Value));
            else
                return Run(new ContainerPath(resourcePath.Value + @"/"));
        }
        // Trims trailing slashes so a container-shaped path is checked as an entry.
        bool CheckAsEntry()
        {
            if (resourcePath.IsCollectionPath)
                return Run(new EntryPath(resourcePath.Value.TrimEnd('/')));
            else
                return Run(new EntryPath(resourcePath.Value));
        }
        switch (checkType)
        {
            case ItemType.Entry:
                return CheckAsEntry();
            case ItemType.Container:
                return CheckAsContainer();
            default:
                // Any other item type tries the container form first and falls back to the entry
                // form only if that returns false.
                return CheckAsContainer() || CheckAsEntry();
        }
    }

    public bool Run(UserInfo currentUser, EntryPath resource)
    {
        return Run(resource as ResourcePath);
    }

    public bool Run(UserInfo currentUser, ContainerPath resource)
    {
        return Run(resource as ResourcePath);
    }

    public bool Run(UserInfo currentUser, ResourcePath resource)
    {
        return Run(resource);
    }

    public bool Run(EntryPath resource)
    {
        return Run(resource as ResourcePath);
    }

    public bool Run(ContainerPath resource)
    {
        return Run(resource as ResourcePath);
    }

    public bool Run(ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath())
        {
            if (resourcePath == Constants.RootContainers.Roles)
                return true;
            else
                return resourcePath.ParentPath() == Constants.RootContainers.Roles && roleStore.Exists(new RoleId(resourcePath.ResourceName()));
        }
        else
        {
            // Three non-empty segments are needed, with the role id second and the user id third;
            // the first segment is not compared with the roles root.
            var parts = resourcePath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return false;
            var roleId = new RoleId(parts[1]);
            var userId = new UserId(parts[2]);
            return roleStore.MemberExists(roleId, userId);
        }
    }
}
