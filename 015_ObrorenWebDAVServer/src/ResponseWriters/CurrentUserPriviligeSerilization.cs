/*
 * Writes the current user's privileges as a current-user-privilege-set holding a privilege array,
 * with each privilege an empty object named by its string form; a null sequence writes nothing.
 * Unlike the ACL writer, each name is not wrapped in a privilege object of its own.
 */
using System.Collections.Generic;
using Obroren.Base;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class CurrentUserPriviligeSerilization
    {
        #region Public Methods

        public static void Serialize(IWebWriter rw, IEnumerable<Privilege> privileges)
        {
            if (privileges == null)
            {
                return;
            }

            rw.WriteStartObject("current-user-privilege-set");
            rw.WriteStartArray("privilege");
            foreach (var privilege in privileges)
            {
                rw.WriteStartObject((string)privilege, true);
                rw.WriteEndObject();
            }

            rw.WriteEndArray();
            rw.WriteEndObject();
        }

        #endregion Public Methods
    }
}
