/*
 * Resolves paths in the roles tree to Entry and Container objects. Run builds them or throws a
 * NotFound ObrorenException, and GetResource wraps Run, turning that exception into a Left value.
 * The overloads taking a UserInfo ignore it and delegate. Entries need store-confirmed membership,
 * and role containers are built from the role store's own record of the role.
 */
namespace Obroren.PrincipalService;

using LanguageExt;
using Abstractions;
using Common;
using Base;
using Base.Interfaces;
using System;

public class RoleGetOperation : IGetResourceOperation
{
    private readonly IRoleStore roleStore;
    public RoleGetOperation(IRoleStore roleStore)
    {

        this.roleStore = roleStore;
    }

    /// <summary>
    /// A ObrorenException raised while resolving becomes a Left value, and any other exception
    /// still propagates.
    /// </summary>
    public Either<ObrorenException, IEntry> GetResource(EntryPath entryPath)
    {
        try
        {
            return Run(entryPath);
        }
        catch (ObrorenException e)
        {
            return e;
        }
    }

    /// <summary>
    /// Works the same as the entry variant: a failed container lookup returns the exception as Left
    /// instead of throwing it.
    /// </summary>
    public Either<ObrorenException, IContainer> GetResource(ContainerPath containerPath)
    {
        try
        {
            return Run(containerPath);
        }
        catch (ObrorenException e)
        {
            return e;
        }
    }

    public Either<ObrorenException, IEntry> GetResource(UserInfo currentUser, EntryPath resourcePath)
    {
        return GetResource(resourcePath);
    }

    public Either<ObrorenException, IContainer> GetResource(UserInfo currentUser, ContainerPath resourcePath)
    {
        return GetResource(resourcePath);
    }

    /// <summary>
    /// Expects exactly three non-empty segments after splitting on '/', with the role id second and
    /// the user id third. A member the store doesn't confirm gives MemberNotFound.
    /// </summary>
    public IEntry Run(EntryPath entryPath)
    {
        var parts = entryPath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3)
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
        var roleId = new RoleId(parts[1]);
        var userId = new UserId(parts[2]);
        if (roleStore.MemberExists(roleId, userId))
            return new Entry(entryPath);
        else
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.MemberNotFound);
    }

    public IContainer Run(ContainerPath containerPath)
    {
        if (containerPath == Constants.RootContainers.Roles)
            return new Container(containerPath);
        // The Container returned for a role takes its path from the role store's GetRole result,
        // not from the requested path. Callers therefore see the path as the store holds it.
        if (containerPath.ParentPath() == Constants.RootContainers.Roles)
            return new Container(roleStore.GetRole(new RoleId(containerPath.ResourceName())).Path);
        else
            throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
    }

    public IEntry Run(UserInfo currentUser, EntryPath entryPath)
    {
        return Run(entryPath);
    }

    public IContainer Run(UserInfo currentUser, ContainerPath containerPath)
    {
        return Run(containerPath);
    }
}
