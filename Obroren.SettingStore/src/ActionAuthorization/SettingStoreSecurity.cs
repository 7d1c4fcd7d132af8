using Obroren.Base;
using Obroren.SecurityService;

namespace Obroren.SettingStore.ActionAuthorization
{
    /// <summary>
    /// The setting store's ISecurity: Obroren.SecurityService's Security with the built-in admin user and role named by
    /// the authorization settings.
    /// </summary>
    public class SettingStoreSecurity : Security
    {
        public SettingStoreSecurity(IAuthorizationSettings authorizationSettings)
            : base(new BuiltInUser(authorizationSettings.AdminAccountName), new BuiltInRole(authorizationSettings.AdminGroupName))
        {
        }
    }
}
