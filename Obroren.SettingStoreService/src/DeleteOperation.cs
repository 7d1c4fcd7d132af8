/*
 * Answers every delete request for the setting store with a refusal. The class keeps the shared
 * storage service it is given, but Run never reaches storage. Callers always get a Forbidden
 * ObrorenException, whatever the user or path.
 */
using System.Net;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for DeleteOperation
    /// </summary>
    internal class DeleteOperation : IDeleteOperation
    {
        private readonly IStorageService storage;

        public DeleteOperation(IStorageService storage)
        {
            this.storage = storage;
        }


        public void Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            // The refusal does not depend on the caller's role, so administrators are refused as
            // well.
            throw new ObrorenException(HttpStatusCode.Forbidden, Resources.ResourceTypeCannotbeDeleted);
        }
    }
}
