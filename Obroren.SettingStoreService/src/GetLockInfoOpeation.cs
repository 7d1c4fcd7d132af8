/*
 * Reports lock state for setting-store resources. Locks are never reported: an existing resource
 * always gives None. The entry and container overloads unwrap the resource's Path and defer to the
 * path overload, which alone queries storage.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using LanguageExt;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetLockInfoOpeation
    /// </summary>
    internal class GetLockInfoOpeation : IGetLockInfoOperation
    {
        private readonly IStorageService storage;

        public GetLockInfoOpeation(IStorageService storage)
        {
            this.storage = storage;
        }

        public Option<ILockInfo> Run(UserInfo currentUser, IEntry resource)
        {
            return Run(currentUser, resource.Path);
        }

        public Option<ILockInfo> Run(UserInfo currentUser, IContainer resource)
        {
            return Run(currentUser, resource.Path);
        }

        public Option<ILockInfo> Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            // An existing path yields None, meaning the resource is not locked. A missing path
            // throws NotFound instead of returning None.
            return storage.IsExists(resourcePath)
                ? Option<ILockInfo>.None
                : throw new ObrorenException(HttpStatusCode.NotFound, Resources.ResourceNotFound);
        }
    }
}
