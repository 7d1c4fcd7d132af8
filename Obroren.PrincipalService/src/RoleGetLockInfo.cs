/*
 * Reports that no role resource is locked: valid paths yield None, and invalid ones throw
 * NotFound. The entry and container overloads pass their resource's path to the ResourcePath
 * overload. That overload accepts the roles root and any collection one level below it without
 * checking the store. It accepts an entry path only when the role store confirms the membership.
 */
namespace Obroren.PrincipalService;

using System;
using LanguageExt;

using Abstractions;
using Common;
using Base;
using Base.Interfaces;

public class RoleGetLockInfo : IGetLockInfoOperation
{
    private readonly IRoleStore roleStore;
    public RoleGetLockInfo(IRoleStore roleStore)
    {

        this.roleStore = roleStore;
    }

    /// <summary>
    /// Goes by the resource's path alone, so the resource's own kind does not affect the answer.
    /// </summary>
    public Option<ILockInfo> Run(UserInfo currentUser, IEntry resource)
    {
        return Run(currentUser, resource.Path);
    }

    public Option<ILockInfo> Run(UserInfo currentUser, IContainer resource)
    {
        return Run(currentUser, resource.Path);
    }

    public Option<ILockInfo> Run(UserInfo currentUser, ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath())
        {
            if (resourcePath == Constants.RootContainers.Roles)
                return Option<ILockInfo>.None;
            if (resourcePath.ParentPath() == Constants.RootContainers.Roles)
                return Option<ILockInfo>.None;
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
        }
        else
        {
            var parts = resourcePath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Segment count is the only shape check. "/r/editors/u1" splits into three parts and
            // goes on to the store, while a two-segment entry path raises RoleNotFound.
            if (parts.Length != 3)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
            var roleId = new RoleId(parts[1]);
            var userId = new UserId(parts[2]);
            if (roleStore.MemberExists(roleId, userId))
                return Option<ILockInfo>.None;
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.MemberNotFound);
        }
    }
}
