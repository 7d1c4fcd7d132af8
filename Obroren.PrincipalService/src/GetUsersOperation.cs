/*
 * Lists the contents of the users root container. Every method accepts only that exact container
 * and throws NotFound for any other path. There are no sub-containers, so the users the store
 * returns for the caller are the only children.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System.Collections.Generic;
using System.Net;

namespace Obroren.PrincipalService
{
    internal class GetUsersOperation : IGetSubResourcesOperation
    {
        private readonly IUserStore userStore;

        public GetUsersOperation(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        public IEnumerable<ContainerPath> GetSubContainers(UserInfo currentUser, ContainerPath containerPath)
        {
            if (containerPath != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
            }

            return new List<ContainerPath>();
        }

        public IEnumerable<EntryPath> GetSubEntries(UserInfo currentUser, ContainerPath containerPath)
        {
            if (containerPath != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
            }

            return userStore.GetUsers(currentUser);
        }

        /// <summary>
        /// Resources are just the entries, so the path check and the result match GetSubEntries.
        /// </summary>
        public IEnumerable<ResourcePath> GetSubResources(UserInfo currentUser, ContainerPath containerPath)
        {
            return GetSubEntries(currentUser, containerPath);
        }
    }
}
