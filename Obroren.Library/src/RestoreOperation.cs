/*
 * Restores an item from the current user's trash to the location recorded when it was trashed. The
 * checks run in order: the path must lie under the trash root, then under the user's own trash
 * folder, and directly inside that folder; the item must exist; and its "trash" property must hold
 * an OriginalPath. Storage then moves the item back, creating the original folder if needed. The
 * trash marker is removed, and the item is returned as read back through the get-resource
 * operation.
 */
using System.Net;
using Microsoft.Extensions.Logging;


using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class RestoreOperation : ResourceOperation, IRestoreOperation
    {
        private readonly IGetResourceOperation _getResourceOperation;

        public RestoreOperation(
            ILogger logger,
            IStorageService storage,
            IGetResourceOperation getResourceOperation
        ) : 
            base(logger, storage)
        {
            _getResourceOperation = getResourceOperation;
        }

        async Task<IResourceInfo> IRestoreOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, string tempLocation)
        {
            if(!resourcePath.IsSubResourceOf(Constants.RootContainers.Trash))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform, Properties.Resources.ResourceCannotBeRestored);
            }

            // The user's trash folder is the trash root plus a collection named after the user id.
            // A path in another user's trash passes the first check but fails this one, giving 403
            // rather than 412.
            var userTrashPath = Constants.RootContainers.Trash.AppendCollectionName((string)currentUser.UserId());
            if (!resourcePath.IsSubResourceOf(userTrashPath))
            {
                throw new ObrorenException(HttpStatusCode.Forbidden, Properties.Resources.AccessForbiddenRestore);
            }

            var parentPath = resourcePath.ParentPath();
            // Only direct children of the user's trash folder can be restored, so an item nested
            // inside a trashed folder is rejected. A null parent skips this check.
            if (parentPath != null && !parentPath.Equals(userTrashPath)) //Not trash root or not client trash root
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform, Properties.Resources.ResourceCannotBeRestored);
            }

            // Collection and entry paths are checked with different storage calls and produce
            // different not-found messages.
            if (resourcePath.IsCollectionPath && !await Storage.IsCollectionExistsAsync(new ContainerPath(resourcePath.Value)))
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Properties.Resources.FolderNotFound);
            }
            if (!resourcePath.IsCollectionPath && !await Storage.IsEntryExistsAsync(new EntryPath(resourcePath.Value)))
            {
                throw new ObrorenException(HttpStatusCode.NotFound, Properties.Resources.DocumentNotFound);
            }
            var trashValue = await Storage.GetPropertyKeyValueCollectionAsync(resourcePath, "trash");
            if (trashValue == null || !trashValue.ContainsKey("OriginalPath"))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform, Properties.Resources.ResourceCannotBeRestored);
            }

            // OriginalPath is used as the destination container. The item is moved into it under
            // OriginalName, not under the name it has in the trash.
            var originalResourcePath = new ContainerPath((string)trashValue["OriginalPath"]);
            if (!await Storage.IsCollectionExistsAsync(originalResourcePath))
            {
                await Storage.CreateCollectionAsync(originalResourcePath);
            }

            string originalResourceName = (string)trashValue["OriginalName"];
            await Storage.MoveAsync(resourcePath, originalResourcePath, originalResourceName, tempLocation);

            // The restored path is built the same way the move placed the item, so the trash
            // property is removed at the item's new location, not the old one.
            ResourcePath restoredItemPath = resourcePath.IsCollectionPath ? originalResourcePath.AppendCollectionName(originalResourceName) : originalResourcePath.AppendEntryName(originalResourceName);
            await Storage.RemovePropertyAsync(restoredItemPath, "trash");
            return (await _getResourceOperation.RunAsync(restoredItemPath)).ValueOrThrow();
        }
    }
}
