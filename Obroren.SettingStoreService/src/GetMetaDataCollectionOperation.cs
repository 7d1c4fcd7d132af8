/*
 * Returns every metadata group stored for a path as nested dictionaries, passing the storage
 * result back unchanged.
 */
using System.Collections.Generic;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetMetaDataCollectionOperation
    /// </summary>
    internal class GetMetaDataCollectionOperation : IGetMetaDataCollectionOperation
    {
        private readonly IStorageService storage;

        public GetMetaDataCollectionOperation(IStorageService storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// The user parameter is ignored and no role check is made, so any caller gets the same
        /// result as the path-only overload.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            return Run(resourcePath);
        }

        public Dictionary<string, Dictionary<string, object>> Run(ResourcePath resourcePath)
        {
            return storage.GetAllMeta(resourcePath);
        }
    }
}
