/*
 * Runs role checks for user, role and settings actions: a list of validators, each tied to one
 * UserAction, is filled with defaults at construction, and CheckRoleForAction runs every validator
 * registered for the requested action, passing HasAdministrativeRole as the admin test. The class
 * also builds two protected access control entries, one granting all privileges to the admin
 * role's path and one granting list to authenticated users.
 */
using Obroren.Base;
using Obroren.Types;
using System.Collections.Generic;
using Obroren.Abstractions;

namespace Obroren.SecurityService
{
    public class Security : ISecurity
    {
        private List<Obroren.Base.ISecurityValidator> _validators;

        public AccessControlElement AdministratorsAllGranted { get; }
        public AccessControlElement AuthenticatedListGranted { get; }
        public IBuiltInUser BuiltInUser { get; }
        public IBuiltInRole BuiltInRole { get; }

        public Security(IBuiltInUser builtInUser, IBuiltInRole builtInRole)
        {
            BuiltInUser = builtInUser;
            BuiltInRole = builtInRole;
            _validators = new List<Obroren.Base.ISecurityValidator>(); ;

            // Called before the entries are built; BuiltInRole must already be assigned because
            // AdministratorsAllGranted reads its AdminRoleURI.
            RegistorDefaultValidators();

            AdministratorsAllGranted = new AccessControlElement()
            {
                PrincipalName = BuiltInRole.AdminRoleURI,
                Granted = true,
                ProtectedAce = true,
                Privileges = new List<Privilege>() { Privileges.All },
            };
            // The path is written out rather than taken from BuiltInUser; with the default names
            // it matches "/users/" plus Auhenticated.
            AuthenticatedListGranted = new AccessControlElement()
            {
                PrincipalName = "/users/authenticated",
                Granted = true,
                ProtectedAce = true,
                Privileges = new List<Privilege>() { Privileges.List }
            };
        }

        public void AddValidator(Obroren.Base.ISecurityValidator validator) => _validators.Add(validator);

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing if the validator is
        /// absent.
        /// </summary>
        public void RemoveValidator(Obroren.Base.ISecurityValidator validator) => _validators.Remove(validator);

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
        /// True for the account named AdminAccountName or for any member of the AdminRoleName role;
        /// with the defaults, user "administrator" or any member of "administrators" qualifies.
        /// </summary>
        public bool HasAdministrativeRole(IUserInfo user)
        {
            if (user.UserId().Equals(BuiltInUser.AdminAccountName))
                return true;
            if (user.IsInRole((RoleId)BuiltInRole.AdminRoleName))
                return true;
            return false;
        }

        void ISecurity.CheckRoleForAction(int actionType, IUserInfo user)
        {
            // Every validator whose action matches runs in list order, so a validator registered
            // twice runs twice. The first throw ends the loop, and an action with no matching
            // validator returns without error.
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
