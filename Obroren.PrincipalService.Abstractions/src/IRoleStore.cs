/*
 * Role persistence contract and disposable. Changing operations take the acting user, while
 * existence checks, GetRoleAsync and member listing take none. Roles are listed as plain strings
 * but looked up as RoleId, and members stream as IUserInfo.
 */
namespace Obroren.PrincipalService.Abstractions;

using Obroren.Types;

public interface IRoleStore : IDisposable
{
    Task AddRoleAsync(IUserInfo currentUser, RoleId roleName);
    Task<RoleId> UpdateAsync(IUserInfo currentUser, RoleId roleName, RoleId newRoleId);
    Task DeleteAsync(IUserInfo currentUser, RoleId roleName);
    Task<bool> ExistsAsync(RoleId roleName);
    Task<RoleId> GetRoleAsync(RoleId roleName);
    IAsyncEnumerable<string> GetRolesAsync(IUserInfo currentUser, CancellationToken cancellationToken);
    IAsyncEnumerable<IUserInfo> GetMembersAsync(RoleId roleName, CancellationToken cancellationToken);
    Task<bool> MemberExistsAsync(RoleId roleName, UserId userName);
    Task AddMemberAsync(IUserInfo currentUser, RoleId roleName, UserId userName);
    Task RemoveMemberAsync(IUserInfo currentUser, RoleId roleName, UserId userName);
}
