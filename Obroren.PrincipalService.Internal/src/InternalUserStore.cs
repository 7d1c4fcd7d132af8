/*
 * Implements a user store over a PrincipalStoreIO backend, handling user creation, claims, logon,
 * password changes and emailed password-reset codes. The constructor makes sure the built-in
 * principals and the configured admin account exist before any call is served. Public interface
 * members check roles through IActionAuthorization, then hand off to private helpers that read and
 * write named properties on the storage. Passwords are kept encrypted under a key derived from the
 * upper-cased user id, and logon decrypts and compares them. Reset codes are stored with a
 * one-hour expiry, emailed through the notification service, and removed from storage on the first
 * check, whether it succeeds or fails.
 */
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Obroren.HelperLibrary;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Obroren.NotificationService.Abstractions;
using Obroren.Functional;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace Obroren.PrincipalService.Internal
{
    /// <summary>
    /// Most IUserStore members are implemented explicitly, so callers reach them through the
    /// interface; GetUserRoles is the only public instance method declared outside it.
    /// </summary>
    public class InternalUserStore : IUserStore
    {
        /// <summary>
        /// Property under which the encrypted password string is stored; existing records are
        /// looked up by this name, so renaming it leaves stored passwords unreachable.
        /// </summary>
        internal static readonly PropertyName _propertyPassword = new PropertyName("password");
        /// <summary>
        /// Property holding the key/value collection with ResetCode and ExpirationDate written by
        /// SendResetPasswordCodeAsync and consumed by CheckPasswordResetCodeAsync.
        /// </summary>
        internal static PropertyName _propertyPasswordResetCode = new PropertyName("resetcode");
        readonly NotificationService.Abstractions.INotificationService _notificationService;
        readonly IActionAuthorization _actionAuthorization;
        readonly PrincipalStoreIO _storage;
        readonly PrincipalServiceConfiguration _config;
        readonly ILogger _logger;

        /// <summary>
        /// Property holding the user's claims collection, written on creation and by
        /// SetUserClaimsAsync.
        /// </summary>
        internal static readonly PropertyName _metaNameUserClaims = new PropertyName("meta.userclaims");

        public InternalUserStore(
            IOptions<PrincipalServiceConfiguration> config,
            PrincipalStoreIO storage,
            IActionAuthorization actionAuthorization,
            INotificationService notificationService,
            ILogger logger)
        {
            // Dereferenced immediately because AdminAccountName is needed below to build the
            // built-in list.
            _config = config.Value;
            _actionAuthorization = actionAuthorization;
            _storage = storage;
            _notificationService = notificationService;
            _logger = logger;
            _logger?.LogInformation("Obroren Internal User Store in Action");
            // The list must be filled before CreateBuiltInUsers runs, and DeleteAsync later uses
            // it to refuse deleting any of these names.
            _builtInUsers = new List<UserId>() { (UserId)"guest", (UserId)"all", (UserId)"owner", (UserId)"authenticated" };
            _builtInUsers.Add((UserId)_config!.AdminAccountName);
            // Runs during construction and blocks on storage calls, so an unreachable store makes
            // the constructor itself fail or hang.
            CreateBuiltInUsers();
        }
        readonly List<UserId> _builtInUsers;
        
        void CreateBuiltInUsers()
        {
            foreach (var u in _builtInUsers)
            {
                // Existing users are skipped, so restarting against the same storage does not
                // recreate or reset them.
                bool exists = _storage.IsUserExistsAsync(u).GetAwaiter().GetResult();
                if (!exists)
                {
                    _storage.CreateUserAsync(u).GetAwaiter().GetResult();
                }
            }
        }

        //-------------------------------------------------------------------------------------------------------------------
        async Task<IUserInfo> IUserStore.CreateUserAsync(IUserInfo currentUser, UserId userId, Dictionary<string, string> claims)
        {
            // The authorization check throws before storage is touched.
            _actionAuthorization.CheckRoleForAction(PrincipalServiceAction.CreateUser, currentUser);
            // Duplicates are rejected with Forbidden, so a second call for the same id never
            // overwrites the first user's data.
            if (await _storage.IsUserExistsAsync(userId)){
                throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.UserAlreadyExists);
            }
            await _storage!.CreateUserAsync(userId);
            // Claims are stored as given here; the long-form-to-short-name merge only runs in
            // SetUserClaimsAsync.
            await _storage.SetPropertyKeyValueCollectionAsync(userId, _metaNameUserClaims, claims);
            // Reloads the stored record with roles so the caller gets what was actually persisted.
            return await StoreHelper.GetUserAsync(_storage, userId, true);
        }

        Task<bool> IUserStore.ExistsAsync(UserId userId)
        {
            return _storage!.IsUserExistsAsync(userId);
        }

        /// <summary>
        /// The currentUser argument is not used; this overload applies no role check.
        /// </summary>
        Task<IUserInfo> IUserStore.GetUserAsync(IUserInfo currentUser, UserId userId, bool withRoles)
        {
            return StoreHelper.GetUserAsync(_storage, userId, withRoles);
        }

        Task<IUserInfo> IUserStore.GetUserAsync(UserId userId, bool withRoles)
        {
            return StoreHelper.GetUserAsync(_storage, userId, withRoles);
        }

        bool IUserStore.IsInRole(IUserInfo user, RoleId roleId)
        {
            return IsInRole(user, roleId);
        }

        async Task<IUserInfo> IUserStore.LogonAsync(UserId userId, string password)
        {
            return await LogonAsync(userId, password);
        }

        async Task IUserStore.SendResetPasswordCodeAsync(UserId userName)
        {
            await SendResetPasswordCodeAsync(userName);
        }

        Task IUserStore.SetPasswordOfUserAsync(IUserInfo currentUser, UserId userId, string newPassword)
        {
            return SetPasswordOfUserAsync(currentUser, userId, newPassword);
        }

        async Task IUserStore.ChangePasswordAsync(IUserInfo currentUser, string oldPassword, string newPassword)
        {
            await ChangePasswordAsync(currentUser, oldPassword, newPassword);
        }

        async Task IUserStore.SetPasswordUsingReferenceAsync(UserId userId, string passwordResetCode, string newPassword)
        {
            await SetPasswordUsingReferenceAsync(userId, passwordResetCode, newPassword);
        }

        async Task IUserStore.SetUserClaimsAsync(IUserInfo currentUser, UserId userId, Dictionary<string, string> userClaims)
        {
            // Users editing their own claims skip the role check; editing another user's claims
            // requires the SetUserProfile action.
            if (!currentUser.IsNameEquals(userId.ToString()))
            {
                _actionAuthorization.CheckRoleForAction(PrincipalServiceAction.SetUserProfile, currentUser);
            }
            var user = await _storage.IsUserExistsAsync(userId);
            if (!user)
            {
                throw new PrincipalServiceException(HttpStatusCode.NotFound, Resources.UserNotFound);
            }
            // Normalizing happens in place on the caller's dictionary before it is written, and
            // the same normalized values go into the log entry.
            NormalizeClaims(userClaims);
            // The whole claims collection is written, so any claim left out of userClaims is not
            // kept from the previous set, as far as this call passes it.
            await _storage.SetPropertyKeyValueCollectionAsync(userId, _metaNameUserClaims, userClaims);
            await _storage.WriteLogAsync(userId, PrincipalServiceAction.SetUserProfile.ToString(), DateTime.UtcNow, currentUser.UserId(), userClaims);
        }

        /// <summary>
        /// Folds the three long-form identity claim URIs into short keys so stored profiles use one
        /// name per field; afterwards the short key is always present, possibly empty.
        /// </summary>
        static void NormalizeClaims(Dictionary<string, string> userClaims)
        {
            MergeClaimName(userClaims, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", "givenname");
            MergeClaimName(userClaims, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", "surname");
            MergeClaimName(userClaims, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", "emailaddress");
        }

        /// <summary>
        /// When both names hold non-empty values the short name wins because it is read last; for
        /// example {long:"Ann", givenname:"Anna"} ends as {givenname:"Anna"}. A long-form key with
        /// an empty value is left in the dictionary, and when neither key has a value the short key
        /// is set to the empty string.
        /// </summary>
        static void MergeClaimName(Dictionary<string, string> userClaims, string removeClaimName, string clainmName)
        {
            string? v = string.Empty;
            if (userClaims.ContainsKey(removeClaimName))
            {
                if (userClaims[removeClaimName].Length > 0)
                {
                    v = userClaims[removeClaimName];
                    userClaims.Remove(removeClaimName);
                }
            }
            if (userClaims.ContainsKey(clainmName))
            {
                if (userClaims[clainmName].Length > 0)
                {
                    v = userClaims[clainmName];
                    userClaims.Remove(clainmName);
                }
            }
            userClaims[clainmName] = v;
        }

        Task IUserStore.DeleteAsync(IUserInfo currentUser, UserId userId)
        {
            return DeleteAsync(currentUser, userId);
        }

        async IAsyncEnumerable<IUserInfo> IUserStore.GetUsersAsync(IUserInfo? currentUser, bool withRoles, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Because this is an async iterator, the role check and the list fetch run only when
            // enumeration starts, not when the method is called.
            _actionAuthorization.CheckRoleForAction(PrincipalServiceAction.ListUsers, currentUser);
            var userlist = await _storage.GetUserList();
            await foreach (var u in userlist.ToAsyncEnumerable())
            {
                // Each user is loaded with a separate storage call, one per enumerated id.
                yield return await StoreHelper.GetUserAsync(_storage, u, withRoles);
            }
        }

        async Task<string> IUserStore.GetStoredPasswordAsync(UserId userId)
        {
            // Throws LogonDenied for empty or unknown names and PreconditionFailed for the
            // all/owner/authenticated principals before any password is read.
            var user = await GetUserWhoHasLogonCapabilityAsync(userId);
            if (user.UserId().Equals("guest"))
            {
                // The guest account has no stored password, so an empty string is returned without
                // reading storage.
                return string.Empty;
            }
            // Returns the decrypted password text, or empty when none is stored.
            return await GetUserPasswordHashAsync(user);
        }

        async Task<Dictionary<string, Dictionary<string, string>>> IUserStore.GetUserMetaAsync(UserId userId)
        {
            var user = await _storage.IsUserExistsAsync(userId);
            if (!user)
            {
                throw new PrincipalServiceException(HttpStatusCode.NotFound, Resources.UserNotFound);
            }
            return await _storage.GetMetaCollectionAsync(userId);
        }

        async Task DeleteAsync(IUserInfo currentUser, UserId userId)
        {
            // Only administrators may delete users; the role check comes before the built-in
            // check, so a non-admin always gets the administrative warning.
            if (!_actionAuthorization.HasAdministrativeRole(currentUser!))
            {
                throw new PrincipalServiceException(System.Net.HttpStatusCode.Forbidden, Obroren.Common.AppErrorCode.AdministrativeFunctionWarning, Resources.AdminFunctionWarning);
            }
            // Comparison ignores case, so "Guest" or an upper-cased admin account name is also
            // refused.
            if (StringOperations.IsStringInArray(userId, _builtInUsers.Select(u => u.ToString()), StringComparison.OrdinalIgnoreCase))
            {
                throw new PrincipalServiceException(HttpStatusCode.Forbidden, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.ActionCannotbeDoneOnBuiltInUsers);
            }
            await _storage.DeleteUser(userId);
        }
        public async Task<List<RoleId>> GetUserRoles(IUserInfo currentUser, UserId userId)
        {
            _actionAuthorization.CheckRoleForAction(PrincipalServiceAction.GetUserRoles, currentUser);
            return await StoreHelper.GetUserRolesInternalAsync(_storage, userId);
        }

        Task IUserStore.LogCurrentUserActionAsync(IUserInfo currentUser, string action, DateTime utcDate, object value)
        {
            // The current user is recorded both as the subject of the log entry and as the actor.
            return _storage.WriteLogAsync(currentUser.UserId(), action, utcDate, currentUser.UserId(), value);
        }

        // --------------------------------------- ---------------------------------------

        bool IsInRole(IUserInfo user, string roleName)
        {
            // Converts the string to a RoleId and defers to the user object's own role list.
            return user!.IsInRole((RoleId)roleName);
        }
        string GeneratePassword()
        {
            const string passwordBase = "0123456789!#&%QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm";
            string password = string.Empty;
            // Generate password
            for (int index = 0; index < 8; index++)
            {
                // Each of the 8 characters is picked with RandomNumberGenerator.GetInt32, whose
                // upper bound is exclusive, so every index from 0 to passwordBase.Length - 1 is
                // possible.
                password += passwordBase.Substring(RandomNumberGenerator.GetInt32(0, passwordBase.Length), 1);
            }
            return password;
        }
        /// <summary>
        /// Find the user record for the userName
        /// confirms the user exists
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        /// <exception cref="PrincipalServiceException"></exception>
        async Task<IUserInfo?> GetUserWhoHasLogonCapabilityAsync(string userName)
        {
            // Make sure we don't get into issues with the underlying directory services if 
            // the uid is empty or null for some reason.
            if (string.IsNullOrEmpty(userName))
            {
                // An empty name and an unknown name both produce the same LogonDenied response.
                throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Obroren.Common.AppErrorCode.LogonDenied, Resources.LogonDenied);
            }

            var exists = await _storage.IsUserExistsAsync(userName);
            if (!exists)
            {
                throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Obroren.Common.AppErrorCode.LogonDenied, Resources.LogonDenied);
            }
            // Loaded with roles because logon returns this object to the caller.
            var user = await StoreHelper.GetUserAsync(_storage, userName, true);

            // Guest and the admin account pass this check; all, owner and authenticated are
            // group-like principals that cannot log on.
            if (user!.IsNameEquals(Constants.BuiltInUser.All) ||
                user.IsNameEquals(Constants.BuiltInUser.Owner) ||
                user.IsNameEquals(Constants.BuiltInUser.Auhenticated))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.OnlyUsersAcceptPasswordProperty);
            }
            return user;
        }
        async Task<IUserInfo?> LogonAsync(string userName, string password)
        {
            var user = await GetUserWhoHasLogonCapabilityAsync(userName);

            // Check for anonymous/'guest' login
            if (user.IsNameEquals("guest"))
            {
                // Guest logs on without any password check, whatever password was supplied.
                return user;
            }
            // Throws LogonDenied when the stored password is missing or does not match; on success
            // the same user object is returned.
            await CheckUserPasswordAsync(user, password);
            return user;
        }

        /// <summary>
        /// Called by adminisator
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="userName"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        async Task SetPasswordOfUserAsync(IUserInfo currentUser, string userName, string newPassword)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }
            if (string.IsNullOrEmpty(newPassword))
            {
                throw new ArgumentNullException(nameof(newPassword));
            }
            // The built-in check runs before the admin check, so a request naming a built-in user
            // fails with PreconditionFailed even for non-admins.
            if (!IsAuthenticableUser(userName))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.OnlyNamedUserCanSetTheirPasswords);
            }
            if (!_actionAuthorization.HasAdministrativeRole(currentUser!))
            {
                throw new PrincipalServiceException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForSettingUserPassword);
            }

            // The user is reloaded so the stored id form is used as the encryption key, not the
            // name exactly as the caller typed it.
            var user = await StoreHelper.GetUserAsync(_storage, userName, false);
            await SetPasswordAsync(user.UserId(), newPassword);
        }
        /// <summary>
        /// Called by administrator or by the same user
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        async Task ChangePasswordAsync(IUserInfo currentUser, string oldPassword, string newPassword)
        {
            if (string.IsNullOrEmpty(newPassword))
            {
                throw new ArgumentNullException(nameof(newPassword));
            }
            // Applies to the caller's own account only; there is no target user parameter.
            if (!IsAuthenticableUser(currentUser.UserId()))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.OnlyNamedUserCanSetTheirPasswords);
            }
            if (currentUser.IsAuthenticated() == false)
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.OnlyNamedUserCanSetTheirPasswords);
            }

            // The old password must verify before the new one is written; a null old password is
            // treated as empty and fails against any stored password.
            await CheckUserPasswordAsync(currentUser, oldPassword);
            await SetPasswordAsync(currentUser.UserId(), newPassword);
        }

        async Task SetPasswordUsingReferenceAsync(string userName, string passwordResetCode, string newPassword)
        {
            // Argument checks come first and all return PreconditionFailed, so reset codes are
            // only looked up for well-formed requests.
            if (string.IsNullOrEmpty(userName))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.UserNameCannotbeBlank, Resources.UserNameCannotbeBlank);
            }
            if (string.IsNullOrEmpty(passwordResetCode))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.PasswordResetForbidden, Resources.SettingPasswordFailedInvalidResetCode);
            }
            if (string.IsNullOrEmpty(newPassword))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.PasswordCannotbeBlank, Resources.PasswordEmpty);
            }
            if (!IsAuthenticableUser(userName))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.OnlyNamedUserCanSetTheirPasswords);
            }
            // Checking the code also consumes it, so a second attempt with the same code fails
            // even if the first call fails later.
            if (!await CheckPasswordResetCodeAsync(userName, passwordResetCode))
            {
                throw new PrincipalServiceException(HttpStatusCode.Forbidden, Obroren.Common.AppErrorCode.PasswordResetForbidden, Resources.SettingPasswordFailedInvalidResetCode);
            }
            var user = await StoreHelper.GetUserAsync(_storage, userName, false);
            // The name as supplied by the caller is used as the encryption key; SetPasswordAsync
            // upper-cases it, so letter case does not change the key.
            await SetPasswordAsync(userName, newPassword);
        }

        bool IsAuthenticableUser(string? userName)
        {
            // Exact match through Equals against Constants.UnAuthenticableUsers; true means the
            // name may hold a password.
            return !Constants.UnAuthenticableUsers.Any(s => s.Equals(userName));
        }
        async Task SendResetPasswordCodeAsync(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }
            if (!IsAuthenticableUser(userName))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.CannotExecuteThisFunctionOnBuiltInPrincipals,
                    Resources.OnlyNamedUserCanSetTheirPasswords);
            }
            var user = await StoreHelper.GetUserAsync(_storage, userName, false);

            // Expiration is one hour from now in the sortable "u" format, which
            // CheckPasswordResetCodeAsync parses back as UTC; for example a code issued at 10:00Z
            // is accepted until 11:00Z.
            var resetInfo = new Dictionary<string, string?>
            {
                { "ResetCode", StringOperations.GetRandomKey(8) },
                { "ExpirationDate", DateTime.UtcNow.AddHours(1.0).ToString("u") }
            };
            // Overwrites any earlier code, so only the most recent request can be redeemed, and
            // the code stays stored even if the email below fails.
            await _storage.SetPropertyKeyValueCollectionAsync(userName, _propertyPasswordResetCode, resetInfo);

            await SendResetCodeToUserAsync(user, resetInfo);
        }

        async Task SendResetCodeToUserAsync(IUserInfo user, Dictionary<string, string?> resetInfo)
        {
            string emailto = user.EmailAddress();
            string language = user.Language(_config.Languages);

            // A user without an email address gets ExpectationFailed, after the reset code has
            // already been stored.
            if (emailto.Length == 0)
            {
                throw new PrincipalServiceException(HttpStatusCode.ExpectationFailed, Resources.UserEmailUnspecified);
            }
            // Newlines are replaced with spaces so a multi-line template still yields a
            // single-line subject.
            var subjectLine = (await Misc.RenderText(_config, language, "forgot-password-subject", new Dictionary<string, string?>())).Replace('\n', ' ');
            var fields = new Dictionary<string, string?>
                {
                    {"subject", subjectLine },
                    { "username", user.UserId() },
                    { "givenname", user.GivenName() },
                    { "surname", user.SurName() }
                };
            // Reset fields only add new keys; subject, username, givenname and surname keep their
            // values if resetInfo has the same key.
            foreach (var f in resetInfo)
            {
                if (!fields.ContainsKey(f.Key))
                {
                    fields.Add(f.Key, f.Value);

                }
            }
            string bodytext = await Misc.RenderText(_config, language, "forgot-password-body", fields);

            // Checked after both templates are rendered, so a missing notification service still
            // costs the rendering work.
            if (_notificationService == null)
            {
                throw new PrincipalServiceException(HttpStatusCode.FailedDependency, $"{Resources.ErrorOccuredWhilleSendingEmail} Notification Service PlugIn Unvailable.");
            }
            var results = await _notificationService.NotifyAsync(
                new Dictionary<string, string?> { { "email", emailto } },
                "EMAIL",
                subjectLine,
                bodytext);

            // A failed send becomes a FailedDependency error carrying the notification service's
            // message.
            if (!results.IsSuccess)
            {
                throw new PrincipalServiceException(HttpStatusCode.FailedDependency, $"{Resources.ErrorOccuredWhilleSendingEmail} {results.Error.Message}");
            }
        }

        async Task<bool> CheckPasswordResetCodeAsync(string userName, string resetCode)
        {
            // The format check comes before any storage access, so a malformed code returns false
            // without removing the user's stored code.
            if (!StringOperations.IsValidRandomKey(resetCode))
            {
                return false;
            }
            var resetInfo = await _storage.GetKeyValueCollectionAsync(userName, _propertyPasswordResetCode);
            // With no stored code, only the admin account can reset, and only with a non-blank
            // code from configuration; that code is compared exactly and never removed.
            if (resetInfo == null)
            {
                if (userName.Equals(_config.AdminAccountName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(_config!.BuiltInPrincipalServiceOptions.AdminPasswordResetCode))
                    {
                        return false;
                    }
                    return _config!.BuiltInPrincipalServiceOptions.AdminPasswordResetCode == resetCode;
                }
                return false;
            }
            // Every rejection from here on removes the stored collection, so a wrong guess
            // invalidates the code that was emailed.
            if (!resetInfo.ContainsKey("ResetCode") || !resetInfo.ContainsKey("ExpirationDate"))
            {
                await _storage.RemovePropertyAsync(userName, _propertyPasswordResetCode);

                return false;
            }

            string? reference = resetInfo["ResetCode"];
            if (string.IsNullOrEmpty(reference))
            {
                await _storage.RemovePropertyAsync(userName, _propertyPasswordResetCode);

                return false;
            }
            // AssumeUniversal with AdjustToUniversal keeps the parsed time in UTC so it compares
            // correctly with DateTime.UtcNow below.
            var expirationDateValid = DateTime.TryParse(resetInfo["ExpirationDate"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime expirationDate);
            if (!expirationDateValid)
            {
                await _storage.RemovePropertyAsync(userName, _propertyPasswordResetCode);

                return false;
            }
            // Ordinal, case-sensitive comparison of the stored and supplied codes.
            if (reference != resetCode)
            {
                await _storage.RemovePropertyAsync(userName, _propertyPasswordResetCode);

                return false;
            }
            if (DateTime.UtcNow > expirationDate)
            {
                await _storage.RemovePropertyAsync(userName, _propertyPasswordResetCode);

                return false;
            }
            // A matching, unexpired code is removed before returning true, so each emailed code
            // works at most once.
            await _storage.RemovePropertyAsync(userName, _propertyPasswordResetCode);

            return true;
        }

        async Task SetPasswordAsync(string userId, string newPwd)
        {
            if (string.IsNullOrEmpty(newPwd))
            {
                throw new PrincipalServiceException(HttpStatusCode.PreconditionFailed, Obroren.Common.AppErrorCode.PasswordCannotbeBlank, Resources.PasswordEmpty);
            }

            // The upper-cased user id is the key, so GetUserPasswordHashAsync must use the same
            // transformation; changing it makes every stored password undecryptable.
            string encryptedPassword = StringOperations.Encrypt(userId.ToUpperInvariant(), newPwd);

            await _storage.SetPropertyValueAsync(userId, _propertyPassword, encryptedPassword);
        }
        async Task CheckUserPasswordAsync(IUserInfo user, string? pwd)
        {
            // A null password becomes empty, which can never match because an empty stored value
            // is rejected first.
            if (pwd == null)
            {
                pwd = string.Empty;
            }
            // An account with no stored password cannot log on through this path, whatever is
            // supplied.
            var storedPassword = await _storage.GetPropertyValueAsync(user.UserId(), _propertyPassword, null);
            if (string.IsNullOrEmpty(storedPassword))
            {
                throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Obroren.Common.AppErrorCode.LogonDenied, Resources.LogonDenied);
            }
            string p = await GetUserPasswordHashAsync(user);
            // Compares the decrypted stored password with the supplied text using ordinal,
            // case-sensitive string equality.
            if (!p.Equals(pwd))
            {
                throw new PrincipalServiceException(HttpStatusCode.Unauthorized, Obroren.Common.AppErrorCode.LogonDenied, Resources.LogonDenied);
            }
        }
        async Task<string> GetUserPasswordHashAsync(IUserInfo user)
        {
            var pws = await _storage.GetPropertyValueAsync(user.UserId(), _propertyPassword, null);
            // Empty is returned both when no password is stored and when the stored value is
            // empty, without calling Decrypt.
            if (string.IsNullOrEmpty(pws))
            {
                return string.Empty;
            }
            // Uses the same upper-cased id key as SetPasswordAsync; the result is the plain
            // password text, not a hash.
            string p = StringOperations.Decrypt(user.UserId().ToString().ToUpperInvariant(), pws);
            return p;
        }
    }
}
