/*
 * Flattens an IUserInfo into a serializable shape: its id, its property dictionary and its roles
 * as strings. The parameterless constructor leaves all three properties null.
 */
using Obroren.Types;
using System.Collections.Generic;
using System.Linq;

namespace Obroren.PrincipalService.UserStoreService
{
    public class FullUserInfo
    {
        public FullUserInfo(IUserInfo userInfo)
        {
            UserName = userInfo.UserId();
            Properties = userInfo.GetProperties();
            Roles = userInfo.GetRoles().Select(r => r.ToString()).ToList();
        }

        public FullUserInfo() {}
        public string UserName { get; set; }
        public List<string> Roles { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
