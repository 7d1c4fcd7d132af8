/*
 * Deletes a user given the path of its entry directly under the users root. The caller is passed
 * to the store together with a UserId built from the entry's resource name.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System.Net;

namespace Obroren.PrincipalService
{

    internal class UserDeleteOperation : IDeleteOperation
    {
        private readonly IUserStore userStore;

        public UserDeleteOperation(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        public void Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            // Every collection path is refused with NotFound. The users root gets a message about
            // root deletion but still the NotFound status.
            if (resourcePath.IsCollectionPath())
            {
                if (resourcePath == Constants.RootContainers.Users)
                {
                    throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.RootFolderCannotbeDeleted);
                }
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
            }

            // An entry in any other parent is reported as a missing document.
            if (resourcePath.ParentPath() != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.DocumentNotFound);
            }

            userStore.Delete(currentUser, new UserId(resourcePath.ResourceName()));
        }
    }
}
