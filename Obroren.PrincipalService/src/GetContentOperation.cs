/*
 * Runs per-user account actions chosen by the "xAction" query parameter, ignoring case, against a
 * user entry directly under the users root container. The password actions look the target user up
 * by the entry's resource name and then call the user store. Only the "roles" action produces
 * content, as UTF-8 JSON. Every other action, including a missing or unknown one, returns an empty
 * byte array.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Obroren.PrincipalService
{
    /// <summary>
    /// it works with
    /// xAction=sendresetcode
    /// xAction=setpasswordusingresetcode and parameters "resetcode","newpassword"
    /// xAction=changepassword and parameters "password","newpassword"
    /// xAction=setpassword and parameters "newpassword"
    /// xAction=roles              returns the roles of the selected user
    /// 
    /// </summary>
    internal class GetContentOperation : IGetContentOperation
    {
        private readonly IUserStore userStore;

        public GetContentOperation(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        /// <summary>
        /// The path check runs before any action, so an entry outside the users root fails with
        /// NotFound even when xAction is absent.
        /// </summary>
        byte[] IGetContentOperation.GetContent(UserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams)
        {
            if (entryPath.ParentPath() != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.UserNotFound);
            }
            // A missing xAction becomes an empty string and falls to the default branch.
            // Lowercasing lets "SendResetCode" match "sendresetcode".
            string action = (GetParamValue("xAction", getParams) ?? string.Empty).ToLowerInvariant();
            switch (action)
            {
                case "sendresetcode":
                    var user2 = userStore.GetUser(entryPath.ResourceName());
                    userStore.SendResetPasswordCode(user2.UserId);
                    break;
                // An absent reset code or new password reaches the store as an empty string.
                case "setpasswordusingresetcode":
                    var resetcode = GetParamValue("resetcode", getParams);
                    var newpassword = GetParamValue("newpassword", getParams);
                    var user5 = userStore.GetUser(entryPath.ResourceName());
                    userStore.SetPasswordUsingReference(user5.UserId, resetcode ?? string.Empty, newpassword ?? string.Empty);
                    break;
                case "setpassword":
                    var newpassword2 = GetParamValue("newpassword", getParams);
                    var user3 = userStore.GetUser(entryPath.ResourceName());
                    userStore.SetPasswordOfUser(currentUser, user3.UserId, newpassword2 ?? string.Empty);
                    break;
                case "changepassword":
                    var username = entryPath.ResourceName();
                    // The name must be "current" in any case, or must match the caller through
                    // IsNameEquals. Any other name is refused with Forbidden before the parameters
                    // are read.
                    if (!username.Equals("current", StringComparison.OrdinalIgnoreCase) && !currentUser.IsNameEquals(username))
                    {
                        throw new ObrorenException(HttpStatusCode.Forbidden, Obroren.Base.Properties.Resources.InvalidUsernameSpecified);
                    }
                    var oldpass = GetParamValue("password", getParams);
                    var newpass = GetParamValue("newpassword", getParams);
                    userStore.GetUser(username);
                    // The change is made on currentUser, not on the user named in the path.
                    userStore.ChangePassword(currentUser, oldpass ?? string.Empty, newpass ?? string.Empty);
                    break;
                case "roles":
                    // When the caller's id equals the resource name, the caller's own UserInfo
                    // supplies the roles with no store lookup. Otherwise the store is queried on
                    // behalf of the caller.
                    UserInfo user4 = currentUser.UserId.Equals(entryPath.ResourceName()) ? currentUser : userStore.GetUser(currentUser, entryPath.ResourceName()!);
                    return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(user4.Roles));
                default:
                    break;
            }
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Every pair is scanned and keys are compared ignoring case, so among keys such as
        /// "NewPassword" and "newpassword" the one enumerated last wins. With no match the result
        /// is an empty string.
        /// </summary>
        private static string? GetParamValue(string paramName, Dictionary<string, string> optionParams)
        {
            var result = string.Empty;
            foreach (var item in optionParams)
            {
                if (item.Key.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                {
                    result = item.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Streaming output is refused, so callers must use the byte-array overload.
        /// </summary>
        void IGetContentOperation.GetContent(UserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams, Stream streamToWrite)
        {
            throw new NotSupportedException();
        }
    }

}
