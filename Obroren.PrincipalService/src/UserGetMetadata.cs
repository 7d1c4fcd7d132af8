/*
 * Reads metadata for the users root or for a single user, ignoring the caller, since both Run
 * overloads use only the path. The root yields an empty dictionary. Other containers, and entries
 * outside the root, throw NotFound. An entry under the root returns the store's metadata for the
 * UserId built from its resource name.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System.Collections.Generic;
using System.Net;

namespace Obroren.PrincipalService
{
    internal class UserGetMetaData : IGetMetaDataCollectionOperation
    {

        private readonly IUserStore userStore;

        public UserGetMetaData(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        public Dictionary<string, Dictionary<string, object>> Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            return Run(resourcePath);
        }

        public Dictionary<string, Dictionary<string, object>> Run(ResourcePath resourcePath)
        {
                if (resourcePath.IsCollectionPath())
                {
                    if (resourcePath == Constants.RootContainers.Users)
                    {
                        return new Dictionary<string, Dictionary<string, object>>();
                    }

                    throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
                }

                if (resourcePath.ParentPath() != Constants.RootContainers.Users)
                {
                    throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.DocumentNotFound);
                }

                // The store's result is returned as is, with no filtering or merging.
                return userStore.GetUserMeta(new UserId(resourcePath.ResourceName()));
            }
    }
}
