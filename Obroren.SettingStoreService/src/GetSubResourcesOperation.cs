/*
 * Lists children of a container in the setting store, which is modelled as one flat level of
 * entries. Sub-container queries return an empty list. Both entry queries list the entries of the
 * Settings root container, whatever path and user are passed in.
 */
using System.Collections.Generic;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetSubResourcesOperation
    /// </summary>
    internal class GetSubResourcesOperation : IGetSubResourcesOperation
    {
        private readonly IStorageService storage;

        public GetSubResourcesOperation(IStorageService storage)
        {
            this.storage = storage;
        }

        public IEnumerable<ContainerPath> GetSubContainers(UserInfo currentUser, ContainerPath containerPath)
        {
            // A new empty list is returned on each call, so callers never see null.
            return new List<ContainerPath>();
        }

        public IEnumerable<EntryPath> GetSubEntries(UserInfo currentUser, ContainerPath containerPath)
        {
            // The containerPath argument is not used; the listing always comes from the Settings
            // root container.
            return storage.GetSubEntries(Constants.RootContainers.Settings);
        }

        public IEnumerable<ResourcePath> GetSubResources(UserInfo currentUser, ContainerPath containerPath)
        {
            return storage.GetSubEntries(Constants.RootContainers.Settings);
        }
    }
}
