/*
 * User persistence contract. Operations that change or list users take the acting IUserInfo, while
 * existence checks, logon, stored-password reads, reset-code operations, metadata and one
 * GetUserAsync overload take only a UserId. IsInRole is its only synchronous member.
 */
namespace Obroren.PrincipalService.Abstractions;

using Types;

public interface IUserStore
{
    Task DeleteAsync(IUserInfo currentUser, UserId userName);
    
    /// <summary>
    /// withRoles asks for the user's role memberships along with the account.
    /// </summary>
    Task<IUserInfo> GetUserAsync(IUserInfo currentUser, UserId userName, bool withRoles);

    Task<IUserInfo> GetUserAsync(UserId user, bool withRoles);

    Task SetUserClaimsAsync(IUserInfo currentUser, UserId userid, Dictionary<string, string> userClaims);
    
    Task<IUserInfo> CreateUserAsync(IUserInfo currentUser, UserId userName, Dictionary<string, string> userClaims);
    
    IAsyncEnumerable<IUserInfo> GetUsersAsync(IUserInfo currentUser, bool withRoles, CancellationToken cancellationToken);

    bool IsInRole(IUserInfo currentUser, RoleId roleName);

    Task<bool> ExistsAsync(UserId userName);

    Task<IUserInfo> LogonAsync(UserId userName, string password);

    Task<string> GetStoredPasswordAsync(UserId userName);

    Task SetPasswordOfUserAsync(IUserInfo currentUser, UserId userName, string newPassword);

    /// <summary>
    /// Takes no UserId, so the target account comes only from currentUser.
    /// </summary>
    Task ChangePasswordAsync(IUserInfo currentUser, string oldPassword, string newPassword);

    /// <summary>
    /// Pairs with SendResetPasswordCodeAsync: the code sent there is passed here as
    /// passwordResetCode.
    /// </summary>
    Task SetPasswordUsingReferenceAsync(UserId userName, string passwordResetCode, string newPassword);

    Task SendResetPasswordCodeAsync(UserId userName);

    Task LogCurrentUserActionAsync(IUserInfo currentUser, string action, DateTime utcDate, object value);

    Task<Dictionary<string, Dictionary<string, string>>> GetUserMetaAsync(UserId userName);
}
