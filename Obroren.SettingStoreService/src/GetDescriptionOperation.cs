/*
 * Answers description requests for the setting store. The only check is whether the path exists in
 * storage: an existing path yields an empty description, and a missing path yields a NotFound
 * error, both returned as an Either.
 */
using System.Net;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using LanguageExt;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetDescriptionOperation
    /// </summary>
    internal class GetDescriptionOperation : IGetDescriptionOperation
    {
        private readonly IStorageService storage;

        public GetDescriptionOperation(IStorageService storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// The method is an explicit interface implementation, so it can only be called through
        /// IGetDescriptionOperation.
        /// </summary>
        Either<ObrorenException, string> IGetDescriptionOperation.Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            // The exception in the false branch becomes the Left value through LanguageExt's
            // implicit conversion; nothing is thrown.
            return storage.IsExists(resourcePath)
                ? Either<ObrorenException, string>.Right(string.Empty)
                : new ObrorenException(HttpStatusCode.NotFound, Resources.FolderNotFound);
        }
    }
}
