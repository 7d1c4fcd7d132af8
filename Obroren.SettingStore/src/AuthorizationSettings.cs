/*
 * Holds the admin account and group names used for authorization; built without arguments it uses
 * "administrator" and "administrators", and both are set only at construction or in an object
 * initializer.
 */
using Obroren.Base;

namespace Obroren.SettingStore;
public class AuthorizationSettings : IAuthorizationSettings
{
    public AuthorizationSettings()
    {
        this.AdminAccountName = "administrator";
        this.AdminGroupName = "administrators";
    }

    public AuthorizationSettings(string adminAccountName, string adminGroupName)
    {
        this.AdminAccountName = adminAccountName;
        this.AdminGroupName = adminGroupName;
    }
    public string AdminAccountName { get; init; }
    public string AdminGroupName { get; init; }
}
