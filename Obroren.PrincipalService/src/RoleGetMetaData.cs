/*
 * Returns metadata for role resources as a nested dictionary that is always empty. The roles root
 * and role containers get one with no store lookup. A member entry gets one only when the role
 * store confirms the user belongs to the role. Any other path throws NotFound: RoleNotFound for
 * bad shapes, MemberNotFound for unknown members.
 */
namespace Obroren.PrincipalService;

using System;
using System.Collections.Generic;
using Obroren.Common;
using Base;
using Base.Interfaces;

public class RoleGetMetaData : IGetMetaDataCollectionOperation
{
    private readonly IRoleStore roleStore;
    public RoleGetMetaData(IRoleStore roleStore)
    {

        this.roleStore = roleStore;
    }

    /// <summary>
    /// The current user plays no part; results depend only on the path and store membership.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> Run(UserInfo currentUser, ResourcePath resourcePath)
    {
        return Run(resourcePath);
    }

    public Dictionary<string, Dictionary<string, object>> Run(ResourcePath resourcePath)
    {
        if (resourcePath.IsCollectionPath())
        {
            if (resourcePath == Constants.RootContainers.Roles)
                return new Dictionary<string, Dictionary<string, object>>();
            if (resourcePath.ParentPath() == Constants.RootContainers.Roles)
                return new Dictionary<string, Dictionary<string, object>>();
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
        }
        else
        {
            // An entry path with segments "r", "editors" and "u1" asks the store whether user "u1"
            // is in role "editors". Each call builds a new empty dictionary, so no instance is
            // shared between callers.
            var parts = resourcePath.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RoleNotFound);
            var roleId = new RoleId(parts[1]);
            var userId = new UserId(parts[2]);
            if (roleStore.MemberExists(roleId, userId))
                return new Dictionary<string, Dictionary<string, object>>();
            else
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.MemberNotFound);
        }
    }
}
