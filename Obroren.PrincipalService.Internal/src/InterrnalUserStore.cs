/*
 * Stores user accounts as entries under the "/users/" storage container and implements the user
 * store contract on top of an IStorageService. The explicit interface members mostly forward to
 * private methods. Those methods check roles through ISecurity, reject built-in pseudo-users, and
 * then read or write properties on the user's entry. A password is kept as a user property,
 * encrypted with the upper-cased user id as key, and is decrypted for comparison at logon. Reset
 * codes are a separate property: they are sent through the notification service and removed once
 * matched. The constructor seeds the built-in users and fills the list of names barred from
 * password operations, and the private password methods read that list; UserStoreHelper holds user
 * creation and claim setting, taking storage and security as arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Properties = Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;

#nullable enable

using static LanguageExt.Prelude;
using LanguageExt;

using Obroren.HelperLibrary;

namespace Obroren.PrincipalService.Internal
{
    public class InterrnalUserStore : IUserStore, IDisposable
    {
        // Properties
        private const string _propertyPassword = "password";
        /// <summary>
        /// The reset code sits beside the password on the same user entry, so storing or consuming
        /// a code never alters the stored password value.
        /// </summary>
        private const string _propertyPasswordResetCode = "resetcode";

        private readonly IStorageService _storage;
        private readonly INotificationServiceContainer _notificationService;
        private readonly ISecurity _security; // for getting the built in users.

        /// <summary>
        /// Set once in the constructor from the Guest, All, Owner and authenticated built-in names;
        /// IsAuthenticableUser compares against it case-insensitively.
        /// </summary>
        private string[] UnAuthenticableUsers;    // users for whom we do not allow password authentication.

        #region IUserStore

        /// <summary>
        /// Builds a new descriptor of RootPath on every call, with DateTime.MinValue for both
        /// timestamps instead of values read from storage.
        /// </summary>
        Container IUserStore.UsersRoot() => new Container(RootPath, DateTime.MinValue, DateTime.MinValue, false, true);

        string IUserStore.GetUserName(UserInfo user) => user.UserId;

        bool IUserStore.IsUserName(UserInfo user, UserId userId)
        {
            // Matching is delegated to UserInfo, so this uses the same rule as the built-in name
            // checks in GetUserWhoHasLogonCapability.
            return user.IsNameEquals(userId);
        }

        void IUserStore.CreateUser(UserInfo currentUser, UserInfo user)
        {
            // Passes true for checkSecurity, so the caller must pass the UserPost role check
            // before the existence check runs.
            UserStoreHelper.CreateUser(_security, _storage, currentUser, user, true);
        }

        UserInfo IUserStore.GetUser(UserInfo currentUser, UserId userId)
        {
            // currentUser is not used here, so no role check is made, unlike GetUsers and
            // GetUserRoles.
            return _storage.GetUser(userId);
        }

        bool IUserStore.Exists(UserId userId)
        {
            return _storage.UserExists(userId);
        }

        UserInfo IUserStore.GetUser(UserId userId)
        {
            return _storage.GetUser(userId);
        }

        bool IUserStore.IsInRole(UserInfo user, RoleId roleId)
        {
            return IsInRole(user, roleId);
        }

        UserInfo IUserStore.Logon(UserId userId, string password)
        {
            return Logon(userId, password);

        }

        void IUserStore.SendResetPasswordCode(UserId userId)
        {
            SendResetPasswordCode(userId);

        }

        void IUserStore.SetPasswordOfUser(UserInfo currentUser, UserId userId, string newPassword)
        {
            SetPasswordOfUser(currentUser, userId, newPassword);
        }

        void IUserStore.ChangePassword(UserInfo currentUser, string oldPassword, string newPassword)
        {
            ChangePassword(currentUser, oldPassword, newPassword);
        }

        void IUserStore.SetPasswordUsingReference(UserId userId, string passwordResetCode, string newPassword)
        {
            SetPasswordUsingReference(userId, passwordResetCode, newPassword);
        }

        void IUserStore.SetUserClaims(UserInfo currentUser, UserId userid, Dictionary<string, object> userClaims)
        {
            UserStoreHelper.SetUserClaims(_security, _storage, currentUser, userid, userClaims);
        }

        void IUserStore.Delete(UserInfo currentUser, UserId userId)
        {
            Delete(currentUser, userId);
        }

        IEnumerable<EntryPath> IUserStore.GetUsers(UserInfo currentUser)
        {
            return GetUsers(currentUser);
        }

        string IUserStore.GetStoredPassword(UserId userId)
        {
            // Throws for blank, unknown, All, Owner and authenticated names, so only ordinary
            // accounts and the guest reach the next check.
            UserInfo user = GetUserWhoHasLogonCapability(userId);
            
            // The guest has no password, so an empty string is returned without reading the
            // property.
            if (user.IsGuest()) return string.Empty;
            
            // Yields the decrypted stored password, or "" when none has been set.
            return GetUserPasswordHash(user);
        }

        private UserInfo GetUser(UserInfo user)
        {
            return _storage.GetUser(user.UserId);
        }

        Dictionary<string, Dictionary<string, object>> IUserStore.GetUserMeta(UserId userId)
        {
            // Checked first so that a missing user yields NotFound rather than whatever GetAllMeta
            // returns for an absent path.
            if (!_storage.UserExists(userId))
                throw new ObrorenException(HttpStatusCode.NotFound, Properties.Resources.UserNotFound);

            return _storage.GetAllMeta(((string)userId).GetUserPath());
        }
        private bool IsUserAuthenticated(UserInfo user)
        {
            return user.IsAuthenticated;
        }

        private void Delete(UserInfo currentUser, UserId userId)
        {
            // The admin check runs before the built-in check, so a non-admin gets Forbidden with
            // 1143 even when naming a built-in user.
            if (!_security.HasAdministrativeRole(currentUser))
                throw new ObrorenException(HttpStatusCode.Forbidden, (AppErrorCode)1143, Properties.Resources.AdminFunctionWarning);

            // Built-in names are matched ignoring case, so a differently cased spelling of a
            // built-in name is refused as well.
            if (((string)userId).IsStringInArray(_security.BuiltInUser.List, StringComparison.OrdinalIgnoreCase))
                throw new ObrorenException(HttpStatusCode.Forbidden, (AppErrorCode)1100, Properties.Resources.BuiltInUserActionCannotbeDone);
            EntryPath path = ((string)userId).GetUserPath();
            _storage.DeleteFile(path);
        }

        private IEnumerable<EntryPath> GetUsers(UserInfo currentUser)
        {
            // The UserGet role check comes first; storage is listed only after it returns.
            _security.CheckRoleForAction(UserAction.UserGet, currentUser);
            // Returns the direct child entries of /users/, which include the built-in users seeded
            // by the constructor.
            return _storage.GetSubEntries(RootPath);
        }

        public Roles GetUserRoles(UserInfo currentUser, UserId userId)
        {
            _security.CheckRoleForAction(UserAction.UserGetRoles, currentUser);
            return _storage.GetUserRolesInternal(userId);
        }

        void IUserStore.LogCurrentUserAction(UserInfo currentUser, UserAction action, DateTime utcDate, object value)
        {
            // The log goes to the acting user's entry, built by appending the current user's id to
            // RootPath, and the action is recorded as its enum name string.
            _storage.WriteLog(RootPath.AppendEntryName(currentUser.UserId), utcDate, currentUser.UserId, action.ToString(), value);
        }

        #endregion

        public static ContainerPath RootPath => new ContainerPath("/users/");
        

        // end of User User store.


        public InterrnalUserStore(IStorageService storage, ISecurity security, INotificationServiceContainer notificationService)
        {

            _storage = storage;
            _security = security;
            _notificationService = notificationService;

            // Seeding in the constructor means the built-in names already exist in storage when
            // the first lookup such as GetUserWhoHasLogonCapability runs.
            CreateBuiltInUsers();
            // Guest is in this list even though GetUserWhoHasLogonCapability lets it through: the
            // guest may log on without a password but cannot set, change or reset one.
            UnAuthenticableUsers = new string[]{ _security.BuiltInUser.Guest, _security.BuiltInUser.All, _security.BuiltInUser.Owner, _security.BuiltInUser.Auhenticated};
            
        }

        // Create built in users, however we do check before trying to create
        // hence if one of the built-in users already exist from previous run, then it will
        // not be created again.
        private void CreateBuiltInUsers()
        {
            foreach (string builtInUserName in _security.BuiltInUser.List)
            {
                if (!_storage.UserExists(builtInUserName))
                {
                    EntryPath entity = builtInUserName.GetUserPath();
                    // Only an empty entry is created; no password property is written for a
                    // built-in user here.
                    _storage.CreateFile(entity);
                }
            }
        }

        private bool IsInRole(UserInfo user, string roleName)
        {
            // Reached from the interface with a RoleId passed as roleName; membership is read from
            // the UserInfo itself, not from storage.
            return user.IsInRole(roleName);
        }

        #region password handling

        /// <summary>
        /// Builds an eight-character string one character per pass, each picked from the inline
        /// character set by an index drawn from the cryptographic RandomNumberGenerator.
        /// </summary>
        private string GeneratePassword()
        {
            string password = string.Empty;

            for (int i = 0; i < 8; i++)
            {
                password = password +
                "0123456789!#&%QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm"
                .Substring(RandomNumberGenerator.GetInt32(0, "0123456789!#&%QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm".Length - 1), 1);
            }

            return password;
        }
        #endregion
        #region User Store interface

        // this is used by user store internals
        // user id check is performed by IsAuthenticableUser below
        private UserInfo GetUserWhoHasLogonCapability(string userName)
        {
            // a valid and non guest user name or ID must be present
            if (string.IsNullOrEmpty(userName))
            {
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.UnauthorizedException, Properties.Resources.LogonDenied);
            }

            // Blank and unknown names both get the same Unauthorized LogonDenied error, so the
            // caller cannot tell which check failed.
            if (!_storage.UserExists(userName))
            {
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.UnauthorizedException, Properties.Resources.LogonDenied);
            }

            UserInfo user = _storage.GetUser(userName);

            // All and Everyone, Owner users are not allowed to login
            if (user.IsNameEquals(_security.BuiltInUser.All) ||
                user.IsNameEquals(_security.BuiltInUser.Owner) ||
                user.IsNameEquals(_security.BuiltInUser.Auhenticated))
            {
                // These pseudo-users exist in storage but get PreconditionFailed instead of
                // Unauthorized; Guest is not tested here and is returned to the caller.
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1100, Properties.Resources.OnlyUsersAcceptPasswordProperty);
            }
            return user;
        }
        private UserInfo Logon(string userName, string password)
        {
            UserInfo user = GetUserWhoHasLogonCapability(userName);
            // The guest returns at once without any password check; every other user must match
            // the stored password or CheckUserPassword throws.
            if (user.IsGuest())
                return user;
            CheckUserPassword(user, password);

            return user;
        }

        private void SetPasswordOfUser(UserInfo currentUser, string userName, string newPassword)
        {
            // here the currentUser is an administrator user who is trying to set password of userName
            // is an authenticable user and current user is administrative. Then the password of the user is
            // set.

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }

            if (string.IsNullOrEmpty(newPassword))
            {
                throw new ArgumentNullException(nameof(newPassword));
            }

            if (!IsAuthenticableUser(userName))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1100, Properties.Resources.OnlyNamedUserCanSetTheirPasswords);
            }

            // Because this comes after the IsAuthenticableUser test, a non-admin naming a
            // pseudo-user gets PreconditionFailed rather than Forbidden.
            if (!_security.HasAdministrativeRole(currentUser))
                throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenForSettingUserPassword);

            UserInfo user = _storage.GetUser(userName);

            // The admin's id goes in as currentUserName, while the encryption key is derived from
            // the target user's id.
            SetPassword(currentUser.UserId, user, newPassword);
        }

        private void ChangePassword(UserInfo currentUser, string oldPassword, string newPassword)
        {
            // here the currently logon user POV is the user
            // first the authentication is checked if the given password is the current password
            // and if so the new password is set.
            if (string.IsNullOrEmpty(newPassword))
            {
                throw new ArgumentNullException(nameof(newPassword));
            }
            if (!IsAuthenticableUser(currentUser.UserId))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1100, Properties.Resources.OnlyNamedUserCanSetTheirPasswords);
            }

            // The authenticated flag is taken from the passed UserInfo, not re-read from storage.
            if (!currentUser.IsAuthenticated)
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1100, Properties.Resources.OnlyNamedUserCanSetTheirPasswords);
            }

            // The old password must match the stored one; a null old password counts as empty, and
            // a user with no stored password is denied.
            CheckUserPassword(currentUser, oldPassword);

            // here the user has posted the current password and the pwd matched the stored pwd.
            SetPassword(currentUser.UserId, currentUser, newPassword);
        }

        private void SetPasswordUsingReference(string userName, string passwordResetCode, string newPassword)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)40406, Properties.Resources.UserNameCannotbeBlank);
            }

            if (string.IsNullOrEmpty(passwordResetCode))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1141, Properties.Resources.SettingPasswordFailedInvalidResetCode);
            }

            if (string.IsNullOrEmpty(newPassword))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1128, Properties.Resources.PasswordEmpty);
            }
            
            if (!IsAuthenticableUser(userName))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1100, Properties.Resources.OnlyNamedUserCanSetTheirPasswords);
            }

            // This runs after all the other checks because a successful match removes the stored
            // code; a request rejected earlier leaves the code usable.
            if (!CheckPasswordResetCode(userName, passwordResetCode))
            {
                throw new ObrorenException(HttpStatusCode.Forbidden, (AppErrorCode)1141, Properties.Resources.SettingPasswordFailedInvalidResetCode);
            }

            UserInfo user = _storage.GetUser(userName);

            // The user's own name is passed as currentUserName because no logged-on user takes
            // part in a reset.
            SetPassword(userName, user, newPassword);
        }

        private bool IsAuthenticableUser(string userName)
        {
            // Example: if "Guest" is in the list, "GUEST" and "guest" are both rejected.
            return !UnAuthenticableUsers.Any(s => s.Equals(userName, StringComparison.OrdinalIgnoreCase));
        }

        private void SendResetPasswordCode(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }
            if (!IsAuthenticableUser(userName))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1100, Properties.Resources.OnlyNamedUserCanSetTheirPasswords);
            }

            UserInfo user = _storage.GetUser(userName);

            // The code is written to the reset-code property before the mail is sent, and
            // CheckPasswordResetCode accepts only the value it reads back from that property.
            string resetCode = StringOperations.GetRandomKey(8); // change the digit count as required
            _storage.SetPropertyValue(userName.GetUserPath(), _propertyPasswordResetCode, resetCode);

            SendResetCodeToUser(user, resetCode);
        }
        

        // wtore properties are out of Abstraction users, hence we can include the property storing code here. These will not be included 
        // in the user file.
        private void SendResetCodeToUser(UserInfo user, string resetCode)
        {
            // The recipient is the user's email address, passed to the notification service under
            // the "email" key with the "EMAIL" channel name.
            string to = user.EmailAddress();
            string subject = "OBROREN password reset request";
            // The body reads "User Name:<id>", a CRLF, then "Reset Code :<code>".
            string message = "User Name:" + user.UserId + "\r\n" + "Reset Code :" + resetCode;
            _notificationService.Notify(new Dictionary<string, string>() { {"email", to } }, "EMAIL", subject, message);
        }

        

        private bool CheckPasswordResetCode(string userName, string resetCode)
        {
            // The format check comes first, so malformed codes are rejected without reading
            // storage.
            if (!StringOperations.IsValidRandomKey(resetCode))
            {
                return false;
            }

            EntryPath entity = userName.GetUserPath();
            string? storedKey = _storage.GetPropertyValue(entity, _propertyPasswordResetCode);

            if (storedKey == null) return false;

            // Uses ordinal, case-sensitive string inequality; on a mismatch the stored code stays
            // in place, so a later correct attempt still succeeds.
            if (storedKey != resetCode) return false;

            // the code is consumed and is nolonger valid.
            _storage.RemoveProperty(entity, _propertyPasswordResetCode);

            // True only after the stored code matched and was removed, which makes each code
            // usable once.
            return true;
        }

        private void SetPassword(string currentUserName, UserInfo user, string newPwd)
        {
            if (string.IsNullOrEmpty(newPwd))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, (AppErrorCode)1128, Properties.Resources.PasswordEmpty);
            }

            EntryPath path = ((string)user.UserId).GetUserPath();
            // The key is the upper-cased id, so "User1" and "USER1" derive the same key;
            // GetUserPasswordHash must decrypt with the same derivation.
            string encrPwd = StringOperations.Encrypt(user.UserId.ToString().ToUpperInvariant(), newPwd);

            _storage.SetPropertyValue(path, _propertyPassword, encrPwd);
        }

        private void CheckUserPassword(UserInfo user, string pwd)
        {
            if(pwd == null) pwd = string.Empty;

            EntryPath path = ((string)user.UserId).GetUserPath();
            string storedPassword = _storage.GetPropertyValue(path, _propertyPassword);

            // A user with no stored password can never log on, whatever password is supplied,
            // including an empty one.
            if(string.IsNullOrEmpty(storedPassword))
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.UnauthorizedException, Properties.Resources.LogonDenied);
            
            // GetUserPasswordHash reads the property a second time and decrypts it; the comparison
            // with the supplied password is case-sensitive.
            if (!GetUserPasswordHash(user).Equals(pwd))
                throw new ObrorenException(HttpStatusCode.Unauthorized, AppErrorCode.UnauthorizedException, Properties.Resources.LogonDenied);
        }

        private string GetUserPasswordHash(UserInfo user)
        {
            EntryPath path = ((string)user.UserId).GetUserPath();
            string storedPassword = _storage.GetPropertyValue(path, _propertyPassword);
            // Returns "" instead of decrypting when no password has been set, which
            // CheckUserPassword has already ruled out on its path.
            if(string.IsNullOrEmpty(storedPassword)) return "";
            
            return StringOperations.Decrypt(user.UserId.ToString().ToUpperInvariant(), storedPassword);
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only the flag is recorded; nothing is released, and later calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// Takes security and storage as parameters, so user creation and claim setting need no
    /// InterrnalUserStore instance.
    /// </summary>
    internal static class UserStoreHelper
    {
        public static void CreateUser(ISecurity security, IStorageService storage, UserInfo currentUser, UserInfo appUser, bool checkSecurity)
        {
            // With checkSecurity false the UserPost role check is skipped entirely, and
            // currentUser is not consulted at all.
            if (checkSecurity)
            {
                security.CheckRoleForAction(UserAction.UserPost, currentUser);
            }

            if (storage.UserExists(appUser.UserId))
            {
                // An existing id is reported as Forbidden with code 1143.
                throw new ObrorenException(HttpStatusCode.Forbidden, (AppErrorCode)1143, Properties.Resources.UserAlreadyExists);
            }

            // Only an empty entry is created at the user path; none of appUser's other data is
            // stored here.
            storage.CreateFile(((string)appUser.UserId).GetUserPath());
        }

        internal static void SetUserClaims(ISecurity security, IStorageService storage, UserInfo currentUser, UserId userId, Dictionary<string, object> userClaims)
        {
            // The UserPostMeta role check runs before the existence check, so an unauthorized
            // caller cannot learn whether the user exists.
            security.CheckRoleForAction(UserAction.UserPostMeta, currentUser);

            if (!storage.UserExists(userId))
                throw new ObrorenException(HttpStatusCode.NotFound, Properties.Resources.UserNotFound);

            ResourcePath path = ((string)userId).GetUserPath();
            // Claims are written as one key/value collection under "meta.userclaims", then the
            // change is logged against the target user's path with the current UTC time and the
            // acting user's id.
            storage.SetPropertyKeyValueCollection(path, "meta.userclaims", userClaims);
            // log
            storage.WriteLog(path, DateTime.UtcNow, currentUser.UserId, UserAction.UserSetClaims.ToString(), userClaims);
        }
    }
}
