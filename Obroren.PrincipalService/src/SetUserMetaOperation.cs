/*
 * Sets metadata on individual users and accepts only the user claims meta name. The three Run
 * overloads reduce an entry, a container or a bare path to its path and share one SetMeta routine.
 * SetMeta validates the path before handing the values to the user store. Containers are refused:
 * Forbidden for the users root and NotFound for any other.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System;
using System.Collections.Generic;
using System.Net;

namespace Obroren.PrincipalService
{
    internal class SetUserMetaOperation : ISetMetaOperation
    {
        private readonly IUserStore userStore;

        public SetUserMetaOperation(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        void ISetMetaOperation.Run(UserInfo currentUser, Abstractions.IEntry resource, string metaName, Dictionary<string, object> metaValues)
        {
            SetMeta(currentUser, resource.Path, metaName, metaValues);
        }

        void ISetMetaOperation.Run(UserInfo currentUser, Abstractions.IContainer resource, string metaName, Dictionary<string, object> metaValues)
        {
            SetMeta(currentUser, resource.Path, metaName, metaValues);
        }

        void ISetMetaOperation.Run(UserInfo currentUser, ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues)
        {
            SetMeta(currentUser, resourcePath, metaName, metaValues);
        }

        /// <summary>
        /// The checks run in a fixed order: collection paths first, then the parent must be the
        /// users root, then the meta name. A bad path is therefore reported before an unknown meta
        /// name.
        /// </summary>
        private void SetMeta(UserInfo currentUser, ResourcePath resourcePath, string metaName, Dictionary<string, object> metaValues)
        {
            if (resourcePath.IsCollectionPath())
            {
                if (resourcePath == Constants.RootContainers.Users)
                {
                    throw new ObrorenException(HttpStatusCode.Forbidden, Obroren.Base.Properties.Resources.MetaCannotbeSetOnThisResourceType);
                }
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
            }

            if (resourcePath.ParentPath() != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.UserNotFound);
            }

            // The name is compared ignoring case, so "Meta.UserClaims" is accepted. The user id is
            // built from the resource name, and the values go to the store unchanged, together
            // with the caller.
            if (metaName.Equals("meta.userclaims", StringComparison.OrdinalIgnoreCase))
            {
                userStore.SetUserClaims(currentUser, new UserId(resourcePath.ResourceName()!), metaValues);
            }
            else
            {
                // Any other meta name is refused with Forbidden rather than NotFound.
                throw new ObrorenException(HttpStatusCode.Forbidden, Obroren.Base.Properties.Resources.MetaSchemaCannotBeFound);
            }
        }
    }
}
