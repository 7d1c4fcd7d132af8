/*
 * Answers owner requests for setting-store resources. No stored owner is read: an existing path
 * yields a UserId wrapping an empty string, and a missing path yields a NotFound error as Left.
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
    /// Summary description for GetOwnerOperation
    /// </summary>
    internal class GetOwnerOperation : IGetOwnerOperation
    {
        private readonly IStorageService storage;

        public GetOwnerOperation(IStorageService storage)
        {
            this.storage = storage;
        }

        public LanguageExt.Either<ObrorenException, UserId> Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            // The owner's identity is not looked up; only existence is checked against storage.
            return storage.IsExists(resourcePath)
                ? LanguageExt.Either<ObrorenException, UserId>.Right(new UserId(string.Empty))
                : new ObrorenException(HttpStatusCode.NotFound, Resources.ResourceNotFound);
        }
    }
}
