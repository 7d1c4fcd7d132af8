/*
 * Gives user resources an ETag pair that is always two empty strings, whatever the caller or path.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;

namespace Obroren.PrincipalService
{
    internal class GetUserETagOperation : IGetETag
    {
        public GetUserETagOperation()
        {
        }

        public (string, string) Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            return (string.Empty, string.Empty);
        }
    }
}
