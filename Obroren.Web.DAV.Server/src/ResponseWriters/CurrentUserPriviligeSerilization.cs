using System.Collections.Generic;
using Obroren.Base;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class CurrentUserPriviligeSerilization
    {
        #region Public Methods

        /// <summary>
        /// A null set writes nothing. Each privilege is written inside its own privilege wrapper
        /// in the array, as in the ACL output.
        /// </summary>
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
                rw.WriteStartObject("privilege", true);
                rw.WriteStartObject((string)privilege);
                rw.WriteEndObject();
                rw.WriteEndObject();
            }

            rw.WriteEndArray();
            rw.WriteEndObject();
        }

        #endregion Public Methods
    }
}
