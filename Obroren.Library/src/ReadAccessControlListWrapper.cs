/*
 * Forwards access-control reads to a wrapped IReadAccessControlList: the current user's privilege
 * set, a resource's ACL, all related ACLs and a single right check. It writes no activity records
 * and queues no actions.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Obroren.Library.DataLayer.Operations;

public sealed class ReadAccessControlListWrapper : OperationWrapper, IReadAccessControlList
{
    private readonly IReadAccessControlList _instance;

    public ReadAccessControlListWrapper(ILogger logger,
                                        IActivityListener activityListener,
                                        IReadAccessControlList instance,
                                        ActionQueue actionQue,
                                        IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)

    {
        _instance = instance;
    }

    /// <summary>
    /// Awaits the wrapped call, so an exception thrown synchronously inside the wrapped method
    /// surfaces through the returned task.
    /// </summary>
    async Task<IEnumerable<IPrivilege>> IReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(IUserInfo? currentUser, ResourcePath resourcePath)
    {
        return (await _instance.ReadCurrentUserPrivilegeSetAsync(currentUser, resourcePath));
    }

    /// <summary>
    /// Returns the wrapped task directly; unlike the awaited members, an exception thrown
    /// synchronously by the wrapped method reaches the caller at call time.
    /// </summary>
    Task<IEnumerable<IAccessControlElement>> IReadAccessControlList.ReadResourceAclAsync(ResourcePath resourcePath)
    {
        return _instance.ReadResourceAclAsync(resourcePath);
    }

    async Task<IEnumerable<IAccessControlElement>> IReadAccessControlList.ReadAllRelatedAclAsync(IUserInfo? currentUser, ResourcePath resourcePath)
    {
        return await _instance.ReadAllRelatedAclAsync(currentUser, resourcePath);
    }

    /// <summary>
    /// The user here is not nullable, unlike the other members that take one.
    /// </summary>
    Task<bool> IReadAccessControlList.UserHasRight(IUserInfo user, ResourcePath resourcePath, IPrivilege privilege)
    {
        return _instance.UserHasRight(user, resourcePath, privilege);
    }
}
