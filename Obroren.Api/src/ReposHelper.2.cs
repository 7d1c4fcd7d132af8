using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using System;
using System.Net;

namespace Obroren.API;

internal static class ReposHelper
{
    /// <summary>
    /// Null, whitespace or "*" give 0. Any other text must parse as a UserAction name or number, or
    /// a 400 ObrorenException is thrown.
    /// </summary>
    public static UserAction ParseUserAction(string actionType)
    {
        UserAction result = 0;
        if (!String.IsNullOrWhiteSpace(actionType) && actionType != "*")
        {
            if (!Enum.TryParse(actionType, out result))
            {
                throw new ObrorenException(HttpStatusCode.BadRequest, "invalid actionType");
            }
        }

        return result;
    }

   
   
}
