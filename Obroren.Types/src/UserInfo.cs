/*
 * Holds a user id, authentication flag, roles and properties, normalized once in the constructor.
 * Building from a claims principal is handed to UserFactory.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Obroren.Types
{
    [Serializable]
    public class UserInfo : IUserInfo
    {
        private readonly List<RoleId> _roles;
        private readonly UserId _userId;
        private readonly bool _isAuthenticated;
        private readonly Dictionary<string, string> _properties;
        public IEnumerable<RoleId> GetRoles()
        {
            // _roles is set by the constructor, so the fallback list applies only if that field is
            // somehow absent.
            return _roles ?? new List<RoleId>();
        }

        public UserId UserId()
        {
            return _userId;
        }

        public bool IsAuthenticated()
        {
            return _isAuthenticated;
        }

        public Dictionary<string, string> GetProperties()
        {
            return _properties;
        }

        public UserInfo(string userName,
            bool isAuthenticated,
            IEnumerable<RoleId> roles,
            Dictionary<string, string> properties)
        {
            // A null or empty name becomes the guest id.
            _userId = string.IsNullOrEmpty(userName) ? Obroren.Types.UserId.Guest() : (UserId)userName;
            // A null or empty name is never authenticated, whatever flag is passed.
            _isAuthenticated = userName != null && userName.Length > 0 && isAuthenticated;
            // Copies roles into a new list, so later changes to the caller's sequence are not seen
            // here.
            _roles = new List<RoleId>();
            if (roles != null)
            {
                _roles.AddRange(roles);
            }
            // Unlike roles, the dictionary is kept by reference, so GetProperties returns the
            // caller's own instance and changes made through either one are shared.
            _properties = properties ?? new Dictionary<string, string>();
        }

        public static IUserInfo CreateFromClaimsPrincipal(ClaimsPrincipal claimsPrincipal)
            => UserFactory.CreateFromClaimsPrincipal(claimsPrincipal);
    }
}
