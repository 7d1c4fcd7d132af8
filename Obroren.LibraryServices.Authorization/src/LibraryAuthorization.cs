using Obroren.Base;
using Obroren.SecurityService;

namespace Obroren.LibraryServices.Authorization
{
    /// <summary>
    /// The library's ISecurity: Obroren.SecurityService's Security with the built-in admin user and role named by the
    /// authorization settings.
    /// </summary>
    public class LibraryAuthorization : Security
    {
        public LibraryAuthorization(IAuthorizationSettings authorizationSettings)
            : base(new BuiltInUser(authorizationSettings.AdminAccountName), new BuiltInRole(authorizationSettings.AdminGroupName))
        {
        }
    }
}
