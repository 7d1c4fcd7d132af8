/*
 * Answers existence checks for setting-store paths by calling the matching storage query: a
 * general existence check, an entry check or a collection check. The main overload takes a generic
 * path and an ItemType. It rewrites the path into container form (with a trailing slash) or entry
 * form (without one) before querying, so the same text can be tested both ways. The user is not
 * used in any check.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for ResourceExistsOperation
    /// </summary>
    internal class ResourceExistsOperation : IResourceExistsOperation
    {
        private readonly IStorageService storage;

        public ResourceExistsOperation(IStorageService storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// Example: the path "a/b" with ItemType.Container is tested as the container "a/b/", and
        /// "a/b/" with ItemType.Entry is tested as the entry "a/b". Any other ItemType tries the
        /// container form first; the entry form is queried only when the container check returns
        /// false.
        /// </summary>
        public bool Run(UserInfo currentUser, Common.IResourcePath resourcePath, ItemType checkType)
        {
            bool CheckAsContainer()
            {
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
                    // TrimEnd strips every trailing slash, so "a//" becomes the entry "a".
                    return Run(new EntryPath(resourcePath.Value.TrimEnd('/')));
                }
                else
                {
                    return Run ( new EntryPath(resourcePath.Value));
                }
            }


            if (checkType == ItemType.Entry)
            {
                return CheckAsEntry();
            }

            if (checkType == ItemType.Container)
            {
                return CheckAsContainer();
            }

            // The short-circuit OR means storage is queried once when a container exists and twice
            // otherwise.
            return CheckAsContainer() || CheckAsEntry();
        }

        public bool Run(UserInfo currentUser, ResourcePath resource)
        {
            return storage.IsExists(resource);
        }

        /// <summary>
        /// This overload asks storage's general IsExists, whereas Run(EntryPath) without a user
        /// asks the entry-specific IsEntryExists, so the two entry overloads may disagree.
        /// </summary>
        public bool Run(UserInfo currentUser, EntryPath resource)
        {
            return storage.IsExists(resource);
        }

        /// <summary>
        /// Unlike the entry overload, this one forwards to the collection-specific check.
        /// </summary>
        public bool Run(UserInfo currentUser, ContainerPath resource)
        {
            return Run(resource);
        }

        public bool Run(EntryPath resource)
        {
            return storage.IsEntryExists(resource);
        }

        public bool Run(ContainerPath resource)
        {
            return storage.IsCollectionExists(resource);
        }

        public bool Run(ResourcePath resource)
        {
            return storage.IsExists(resource);
        }
    }
}
