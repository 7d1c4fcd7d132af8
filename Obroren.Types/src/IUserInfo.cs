/*
 * Defines the user contract (id, authentication flag, roles, extra string properties) plus the
 * shared path separator character constant.
 */
using System.Collections.Generic;

namespace Obroren.Types
{
    public interface IUserInfo
    {
        UserId UserId();
        bool IsAuthenticated();
        IEnumerable<RoleId> GetRoles();
        Dictionary<string, string> GetProperties();
    }
    public static class Notations
    {
        /// <summary>NOrmal dir seperator</summary>
        public const char DirectorySeperator = '/';
    }

}
