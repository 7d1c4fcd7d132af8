using System;
using System.Collections.Generic;
using Obroren.Abstractions;
using Obroren.Common;

namespace Obroren.Base.Interfaces;

/// <summary>
/// Overloads that take currentUser act on behalf of that user. GetUser(UserId) and the Exists and
/// Logon lookups take no acting user.
/// </summary>
public interface IUserStore : IDisposable
{
    /// <summary>
    /// Return the user Name
    /// </summary>
    string GetUserName(UserInfo user);

    /// <summary>
    /// Check if its the given name 
    /// </summary>
    bool IsUserName(UserInfo user, UserId userId);

    /// <summary>
    /// Delete a user account
    /// </summary>
    void Delete(UserInfo currentUser, UserId userId);

    /// <summary>
    /// Return a User info for the given user
    /// </summary>
    UserInfo GetUser(UserInfo currentUser, UserId userId);

    /// <summary>
    /// Return a User object from the store
    /// </summary>
    UserInfo GetUser(UserId user);

    /// <summary>
    /// Set user claims like email address, phone number etc.
    /// </summary>
    void SetUserClaims(UserInfo currentUser, UserId userid, Dictionary<string, object> userClaims);

    /// <summary>
    /// Make sure user is stored in storage and returns the user object
    /// </summary>
    void CreateUser(UserInfo currentUser, UserInfo user);

    /// <summary>
    /// Return the paths of all users
    /// </summary>
    IEnumerable<EntryPath> GetUsers(UserInfo currentUser);

    /// <summary>
    /// Is the user a member of the role
    /// </summary>
    bool IsInRole(UserInfo currentUser, RoleId roleId);

    /// <summary>
    /// Does the given User Id exists in password database
    /// </summary>
    bool Exists(UserId userId);

    /// <summary>
    /// Log on the user to the system
    /// </summary>
    UserInfo Logon(UserId userId, string password);

    /// <summary>
    /// Return the stored passwordin plain text (Encrypted format)
    /// If there is none, return null so user can be created using 3rd party
    /// authentication method
    /// </summary>
    string GetStoredPassword(UserId userId);

    /// <summary>
    /// Sets another user's password by id and needs no old password; compare ChangePassword.
    /// </summary>
    void SetPasswordOfUser(UserInfo currentUser, UserId userId, string newPassword);

    /// <summary>
    /// Changes the acting user's own password, so no target id is passed and the old password is
    /// required.
    /// </summary>
    void ChangePassword(UserInfo currentUser, string oldPassword, string newPassword);

    /// <summary>
    /// Completes a reset begun by SendResetPasswordCode; the code must be one the store saved for
    /// that user.
    /// </summary>
    void SetPasswordUsingReference(UserId userId, string passwordResetCode, string newPassword);

    /// <summary>
    /// Send user a reset code for password reset
    /// The service must Store the password reset code for later use
    /// </summary>
    void SendResetPasswordCode(UserId userName);

    /// <summary>
    /// The caller supplies the time in UTC; the store does not take the time itself.
    /// </summary>
    void LogCurrentUserAction(UserInfo currentUser, UserAction action, DateTime utcDate, object value);

    /// <summary>
    /// Same nested shape as IGetMetaDataCollectionOperation: meta name to that meta's values.
    /// </summary>
    Dictionary<string, Dictionary<string, object>> GetUserMeta(UserId userName);

    /// <summary>
    /// Return a container / folder/ database object which contains all the users 
    /// This is used to traverse the users if the user management type is not domain
    /// else used to access the storage location of role store.
    /// thus this should be similar to format of the RolesRoot container container object
    /// </summary>
    Container UsersRoot();
}
