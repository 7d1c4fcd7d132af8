/*
 * Describes user resources, which never have a description. Errors are returned on the left side
 * of the Either rather than thrown. The users root and any entry directly under it yield an empty
 * string. Other containers yield FolderNotFound, and entries elsewhere yield DocumentNotFound.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using LanguageExt;
using System.Net;

namespace Obroren.PrincipalService
{
    internal class UserGetDescription : IGetDescriptionOperation
    {
        private readonly IUserStore userStore;

        public UserGetDescription(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        Either<ObrorenException, string> IGetDescriptionOperation.Run(UserInfo currentUser, ResourcePath resourcePath)
        {
                if (resourcePath.IsCollectionPath())
                {
                    if (resourcePath == Constants.RootContainers.Users)
                    {
                        // The string and the exception convert implicitly to the right and left
                        // sides of the Either.
                        return string.Empty;
                    }
                    return new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);

                }

                if (resourcePath.ParentPath() != Constants.RootContainers.Users)
                {
                    return new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.DocumentNotFound);
                }

                return string.Empty;
            }
        }
}
