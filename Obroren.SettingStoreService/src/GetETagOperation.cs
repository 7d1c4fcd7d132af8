/*
 * Returns the ETag and checksum of a path as a tuple. It asks storage for both values only when
 * the path exists. A missing path gives two empty strings instead of an error.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetETagOperation
    /// </summary>
    internal class GetETagOperation : IGetETag
    {
        private readonly IStorageService storage;

        public GetETagOperation(IStorageService storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// returns (Etag, ChecmSum)
        /// </summary>
        public (string, string) Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            // Callers that need to tell a missing resource apart must test for empty strings,
            // because no exception or Left value is produced.
            return storage.IsExists(resourcePath)
                   ? storage.GetETagAndCheckSum(resourcePath)
                   : (string.Empty, string.Empty);
        }
    }


}
