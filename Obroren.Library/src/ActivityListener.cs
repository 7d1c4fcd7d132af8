/*
 * Filters storage activity and forwards it to a log service, and reads that log back. A write is
 * dropped when the resource's root is in Constants.NoLogPaths or when its action is not in the set
 * built once by the constructor; otherwise it is recorded with a '/users/…' principal string. Both
 * read overloads pass a path or an id query straight to the same service, with an optional action
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

/// <summary>
/// Class logging every actions done on items or containers in the storage. 
/// </summary>
public sealed class ActivityListener : ResourceOperation, IActivityListener
{
    /// <summary>
    /// Built once per instance by GetLoggingActions. A HashSet gives constant-time membership tests
    /// on every write, and only actions in it reach the log service.
    /// </summary>
    private readonly HashSet<UserAction> _logActionList;
    private readonly IActivityLogService _activityLogService;

    public ActivityListener(ILogger logger, IStorageService storage, IActivityLogService activityLogService)
      : base(logger, storage)
    {
        _activityLogService = activityLogService;
        _logActionList = GetLoggingActions();
    }

    /// <summary>
    /// This is an explicit interface implementation, so it is reachable only through
    /// IActivityListener. The root check runs before the action check, and either one returns
    /// without writing anything.
    /// </summary>
    void IActivityListener.WriteActivity(IUserInfo currentUser, Guid id, ResourcePath resourcePath, UserAction actionType, DateTime actionDate, string actionValue)
    {
        if (resourcePath.GetRoot().IsRootPath(Constants.NoLogPaths))
        {
            return;
        }
        // Perform the logging if the action has been configured to do so
        if (!_logActionList.Contains(actionType))
        {
            return;
        }

        // Get the username from the current user
        UserId userId = currentUser.UserId();
        // A user id whose string form is null, empty or whitespace is logged as '/users/guest'.
        // Any other id is prefixed, so id 'ab12' becomes '/users/ab12'.
        string username = string.IsNullOrWhiteSpace(userId) ? "/users/guest" : "/users/" + userId.ToString();

        // The action is stored as its enum name string, which is also the form the read filters
        // compare against.
        _activityLogService.WriteLog(id, resourcePath, actionType.ToString(), actionDate, username, actionValue);
    }

    Task<IEnumerable<ILogEntry>> IActivityListener.ReadActivity(IUserInfo currentUser, ResourcePath resourcePath, UserAction filterActionType)
    {
        // UserAction.NoAccess means "no filter": it is sent as an empty string, and any other
        // action is sent as its enum name. A caller wanting every entry for the path therefore
        // passes NoAccess.
        return _activityLogService.ReadLogsAsync(resourcePath, filterActionType == UserAction.NoAccess ? string.Empty : filterActionType.ToString());
    }

    Task<IEnumerable<ILogEntry>> IActivityListener.ReadActivity(IUserInfo currentUser, Guid id, UserAction filterActionType)
    {
        // Same filter rule as the path overload, but the query is keyed by resource id instead of
        // path.
        return _activityLogService.ReadLogsAsync(id, filterActionType == UserAction.NoAccess ? string.Empty : filterActionType.ToString());
    }

    /// <summary>
    /// Membership in this set is what makes an action loggable. It holds both general action names
    /// and the names the operation wrappers write.
    /// </summary>
    private HashSet<UserAction> GetLoggingActions()
    {
        return new HashSet<UserAction> { 
            UserAction.Upload, 
            UserAction.Create, 
            UserAction.Collect, 
            UserAction.Delete, 
            UserAction.Purge, 
            UserAction.Checkout, 
            UserAction.Lock, 
            UserAction.Move, 
            UserAction.Download,
            UserAction.Restore,
            UserAction.PropertiesChange,
            UserAction.LockTraversal, 
            UserAction.ACLTraversal, 
            UserAction.CheckinTraversal,
            UserAction.ShareLinkChange,
            UserAction.ACLChange,
            UserAction.Rename,
            UserAction.Share,
            UserAction.VersionDelete,
            UserAction.Unkock,
            // the names the operation wrappers write
            UserAction.New, UserAction.NewVersion, UserAction.CreateFolder, UserAction.CopyFile, UserAction.MoveEntry, UserAction.MoveContainer,
            UserAction.CheckInFile, UserAction.CheckOutFile, UserAction.UnCheckOut, UserAction.RefreshLock,
            UserAction.SetAttributes, UserAction.DeleteAttribute, UserAction.SetOwner, UserAction.SetDescription, UserAction.SetCreationDate,
            UserAction.SetHiddenAttribute, UserAction.SetReadOnlyAttribute, UserAction.MoveToCutOff, UserAction.RemoveCutOff,
            UserAction.GetAccessControlInformation, UserAction.ReplaceAccessControlInformation
            };
    }
}
