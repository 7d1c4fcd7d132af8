/*
 * Forwards access-control reads unchanged to a wrapped IReadAccessControlList: the current user's
 * privilege set, a resource's own entries, all related entries for a user, and a yes-or-no right
 * check for a given action. Nothing is logged or queued, so these calls have no side effects
 * beyond the wrapped ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Base;
using Microsoft.Extensions.Logging;
using Obroren.Types;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public sealed class ReadAccessControlListWrapper : OperationWrapper, IReadAccessControlList
{
    private readonly IReadAccessControlList _instance;
    
    public ReadAccessControlListWrapper(ILogger logger, IActivityListener activityListener, IReadAccessControlList instance,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }

    async Task<IEnumerable<Privilege>> IReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        return await _instance.ReadCurrentUserPrivilegeSetAsync(currentUser, resourcePath);
    }
    
    Task<IEnumerable<IAccessControlElement>> IReadAccessControlList.ReadResourceAclAsync(ResourcePath resourcePath)
    {
        return _instance.ReadResourceAclAsync(resourcePath);
    }
    
    async Task<IEnumerable<IAccessControlElement>> IReadAccessControlList.ReadAllRelatedAclAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        return await _instance.ReadAllRelatedAclAsync(currentUser, resourcePath);
    }

    /// <summary>
    /// The task from the wrapped check is returned directly, so its true or false result reaches
    /// the caller as is.
    /// </summary>
    Task<bool> IReadAccessControlList.UserHasRight(IUserInfo user, ResourcePath resourcePath, UserAction userAction)
    {
        return _instance.UserHasRight(user, resourcePath, userAction);
    }
}
