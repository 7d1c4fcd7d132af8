/*
 * Reports lock state for user resources, which are never locked. The entry and container overloads
 * reduce their argument to its path. The users root and entries directly under it yield None,
 * while other paths throw NotFound instead of returning an error value.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using LanguageExt;
using System.Net;

namespace Obroren.PrincipalService
{
    internal class UserGetLockInfo : IGetLockInfoOperation
    {
        private readonly IUserStore userStore;

        public UserGetLockInfo(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        public Option<ILockInfo> Run(UserInfo currentUser, Abstractions.IEntry resource)
        {
            return Run(currentUser, resource.Path);
        }

        public Option<ILockInfo> Run(UserInfo currentUser, Abstractions.IContainer resource)
        {
            return Run(currentUser, resource.Path);
        }

        /// <summary>
        /// The store is not consulted, so a name that matches no user still yields None when its
        /// path has the right parent.
        /// </summary>
        public Option<ILockInfo> Run(UserInfo currentUser, ResourcePath resourcePath)
        {
            if (resourcePath.IsCollectionPath())
            {
                if (resourcePath == Constants.RootContainers.Users)
                {
                    return Option<ILockInfo>.None;
                }
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);

            }

            if (resourcePath.ParentPath() != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.DocumentNotFound);
            }
            return Option<ILockInfo>.None;
        }
    }
}
