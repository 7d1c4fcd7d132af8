using System;

namespace Obroren.Base;

/// <summary>
/// Extnsions to make life easier for user interfaces
/// </summary>
public static class UserInfoExtensions
{
    /// <summary>
    /// Check if the names are equal
    /// </summary>
    public static bool IsNameEquals(this UserInfo userInfo, string other)
    {
        // Comparison ignores case, so "Bob" matches "bob". A null name throws, because
        // UserId.Equals calls ToString on it.
        return userInfo.UserId.Equals(other);
    }

    /// <summary>
    /// return true if it's the guest account
    /// </summary>
    public static bool IsGuest(this UserInfo userInfo)
    {
        // This is a prefix test, so any id that begins with the guest account name counts as
        // guest.
        return userInfo.UserId.ToString().StartsWith(Constants.PrimaryAccountName.Guest);
    }

    /// <summary>
    /// IS this user a member of the role
    /// </summary>
    public static bool IsInRole(this UserInfo userInfo, RoleId roleId)
    {
        // Role ids are compared ignoring case.
        return userInfo.Roles.Exists(roleInfo => roleInfo.RoleId.Equals(roleId));
    }

    /// <summary>
    /// Return the email address of the user if it exists
    /// </summary>
    public static string EmailAddress(this UserInfo userInfo)
    {
        // Returns an empty string, never null, when the "email" key is absent.
        return !userInfo.Properties.ContainsKey("email") ? string.Empty : userInfo.Properties["email"];
    }
}
