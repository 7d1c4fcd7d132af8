/*
 * Enums for the principal service: PrincipalServiceAction numbers each user and role operation
 * from 51 to 62, and the two management-authority enums choose Domain (0) or LocalMachine (1).
 */
namespace Obroren.PrincipalService.Abstractions;

public enum PrincipalServiceAction
{
    // user authorizations
    SetUserProfile = 51,
    DeleteUser = 52,

    // role authorizations
    DeleteRole = 53,
    AddNewRole = 54,
    RenameRole = 55,
    AddRoleMember = 56,
    DeleteRoleMember = 57,
    ListRoleMembers = 58,
    ListRoles = 59,
    ListUsers = 60,
    CreateUser = 61,
    GetUserRoles = 62
}
  
public enum RoleManagementAuthority
{
    Domain = 0,
    LocalMachine
}

public enum UserManagementAuthority
{
    Domain = 0,
    LocalMachine
}
