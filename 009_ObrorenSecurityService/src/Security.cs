using Obroren.Base;
using Obroren.Base.Interfaces;
using System.Collections.Generic;
using Obroren.Abstractions;

namespace Obroren.SecurityService
{
    /// <summary>
    /// Holds the built-in names, the two default access entries and the validators that gate each
    /// UserAction.
    /// </summary>
    public class Security : ISecurity
    {
        private List<ISecurityValidator> _validators;

        public AccessControlElement AdministratorsAllGranted { get; }
        public AccessControlElement AuthenticatedListGranted { get; }
        public IBuiltInUser BuiltInUser { get; }
        public IBuiltInRole BuiltInRole { get; }

        public Security(IBuiltInUser builtInUser, IBuiltInRole builtInRole)
        {
            BuiltInUser = builtInUser;
            BuiltInRole = builtInRole;
            // Must exist before RegistorDefaultValidators adds to it.
            _validators = new List<ISecurityValidator>(); ;

            RegistorDefaultValidators();

            // Built after BuiltInRole is assigned because the principal is its AdministratorsURI,
            // e.g. "/roles/administrators".
            AdministratorsAllGranted = new AccessControlElement()
            {
                PrincipalName = BuiltInRole.AdministratorsURI,
                Granted = true,
                ProtectedAce = true,
                Privileges = new List<Privilege>() { Privileges.All },
            };
            AuthenticatedListGranted = new AccessControlElement()
            {
                PrincipalName = "/users/authenticated",
                Granted = true,
                ProtectedAce = true,
                Privileges = new List<Privilege>() { Privileges.List }
            };
        }

        public void AddValidator(ISecurityValidator validator) => _validators.Add(validator);

        public void RemoveValidator(ISecurityValidator validator) => _validators.Remove(validator);

        /// <summary>
        /// Calling this again adds a second set; every match runs, so each check would run twice.
        /// </summary>
        public void RegistorDefaultValidators()
        {
            AddValidator(new SetUserProfileValidator());
            AddValidator(new SetApplicationSettingValidator());
            AddValidator(new DeleteUserValidator());
            AddValidator(new ListUsersValidator());
            AddValidator(new CreateUserValidator());
            AddValidator(new UpdateUserValidator());
            AddValidator(new ListRoleMembersValidator());
            AddValidator(new ListRolesValidator());
            AddValidator(new DeleteRoleValidator());
            AddValidator(new AddNewRoleValidator());
            AddValidator(new RenameRoleValidator());
            AddValidator(new AddRoleMemberValidator());
            AddValidator(new RemoveRoleMemberValidator());
        }

        /// <summary>
        /// Matching the built-in administrator name is enough even without membership in the
        /// administrators role.
        /// </summary>
        public bool HasAdministrativeRole(UserInfo user)
        {
            if (user.UserId.Equals(BuiltInUser.Administrator))
                return true;
            if (user.IsInRole((RoleId)BuiltInRole.Administrators))
                return true;
            return false;
        }

        /// <summary>
        /// Every validator registered for the action runs in order; the first to throw stops the
        /// rest. No match means no restriction.
        /// </summary>
        void ISecurity.CheckRoleForAction(UserAction actionType, UserInfo user)
        {
            foreach (var validator in  _validators)
            {
                if (validator.UserAction == actionType)
                {
                    validator.Invoke(user, HasAdministrativeRole); 
                }
            }
        }
    }
}
