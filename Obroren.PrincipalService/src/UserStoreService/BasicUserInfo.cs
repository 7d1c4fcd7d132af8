/*
 * Holds only a user's name, given directly or taken from an IUserInfo's UserId; role member lists
 * return these.
 */
using Obroren.Types;

namespace Obroren.PrincipalService.UserStoreService
{
    public class BasicUserInfo
    {
        public BasicUserInfo(IUserInfo userInfo)
        {
            UserName = userInfo.UserId();
        }

        public BasicUserInfo(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; init; }
    }
}
