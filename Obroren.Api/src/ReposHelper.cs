/*
 * Turns an action-type query string into a UserAction value, using the enum's default (zero) value
 * when no specific action is requested.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.API.Models;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;

namespace Obroren.API
{
    internal static class ReposHelper
    {
        public static UserAction ParseUserAction(string actionType)
        {
            UserAction userAction = default(UserAction);

            // Null, empty, whitespace or "*" all mean no specific action and keep the default
            // value.
            if (!string.IsNullOrWhiteSpace(actionType) && actionType != "*")
            {
                // Enum.TryParse also accepts numeric strings, so "3" parses to the value 3 even if
                // no member has that value; names are matched case-sensitively.
                if (!System.Enum.TryParse<UserAction>(actionType, out userAction))
                {
                    // Any other string that does not parse is reported as a 400 through the
                    // ObrorenException path.
                    throw new ObrorenException(HttpStatusCode.BadRequest, "invalid actionType");
                }
            }

            return userAction;
        }

    }
}
