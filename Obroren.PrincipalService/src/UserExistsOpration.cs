/*
 * Answers whether a path names the users root container or an existing user. Every public Run
 * overload ends in one of two checks. The container check accepts only the users root and throws
 * NotFound otherwise. The entry check requires the users root as parent, treats the name "current"
 * as always present, and otherwise asks the user store. The caller passed to Run is never
 * consulted.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using System.Net;

namespace Obroren.PrincipalService
{
    internal class UserExistsOpration : IResourceExistsOperation
    {
        private readonly IUserStore userStore;

        public UserExistsOpration(IUserStore userStore)
        {
            this.userStore = userStore;
        }


        /// <summary>
        /// checkType decides how the path is read. Container adds a trailing "/". Resource trims
        /// every trailing "/". Run(ContainerPath) either returns true or throws, so with the
        /// default type a container that is not found falls back to the entry check.
        /// </summary>
        public bool Run(UserInfo currentUser, IResourcePath resourcePath, ItemType checkType)
        {
            // Both local functions capture resourcePath and call the path-only Run overloads, so
            // the chosen reading decides which of the two checks applies.
            bool CheckAsContainer() {
                if (resourcePath.IsCollectionPath)
                {
                    return Run(new ContainerPath(resourcePath.Value));
                }
                else
                {
                    return Run(new ContainerPath(resourcePath.Value + "/"));
                }                    
            }
            bool CheckAsEntry()
            {
                if (resourcePath.IsCollectionPath)
                {
                    return Run(new EntryPath(resourcePath.Value.TrimEnd('/')));
                } 
                else
                {
                    return Run(new EntryPath(resourcePath.Value));
                }                    
            }

            switch (checkType)
            {
                case ItemType.Container:
                    return CheckAsContainer();
                case ItemType.Resource:
                    return CheckAsEntry();
                // Only ObrorenException triggers the entry fallback, and any other exception from
                // the container check propagates. For example, a user path read as a container
                // gets a trailing "/", which is not the users root, so it throws NotFound and is
                // then checked as an entry.
                default:
                    try
                    {
                        return CheckAsContainer();
                    }
                    catch (ObrorenException)
                    {
                        return CheckAsEntry();
                    }
            }
        }

        /// <summary>
        /// Routes by the path's own collection flag, with no fallback between the two checks.
        /// </summary>
        public bool Run(UserInfo currentUser, ResourcePath resource)
        {
            if (!resource.IsCollectionPath())
            {
                return Run(new EntryPath(resource.Value));
            }

            return Run(new ContainerPath(resource.Value));
        }

        /// <summary>
        /// True only for a non-collection entry directly under the users root whose name is
        /// "current" in any case.
        /// </summary>
        private bool IsCurrentUser(EntryPath resourcePath)
        {
            return !resourcePath.IsCollectionPath() &&
                resourcePath.ParentPath() == Constants.RootContainers.Users &&
                resourcePath.ResourceName().Equals("current", System.StringComparison.OrdinalIgnoreCase);
        }

        public bool Run(UserInfo currentUser, EntryPath resource)
        {
            return Run(resource);
        }

        public bool Run(UserInfo currentUser, ContainerPath resource)
        {
            return Run(resource);
        }

        public bool Run(EntryPath resource)
        {
            if (resource.ParentPath() != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.UserNotFound);
            }

            // The "current" alias short-circuits before any store lookup, even for a caller that
            // has no stored record.
            if (IsCurrentUser(resource))
            {
                return true;
            }

            // Other names are checked in the store through a UserId built from the resource name.
            return userStore.Exists(new UserId(resource.ResourceName()));
        }
        public bool Run(Obroren.Common.ContainerPath resource)
        {
            if (resource != Constants.RootContainers.Users)
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Obroren.Base.Properties.Resources.FolderNotFound);
            }

            return true;
        }

        /// <summary>
        /// Routes the same way as the overload that takes a caller.
        /// </summary>
        public bool Run(ResourcePath resource)
        {
            if (!resource.IsCollectionPath())
            {
                return Run(new EntryPath(resource.Value));
            }
            return Run(new ContainerPath(resource.Value));
        }
    }
}
