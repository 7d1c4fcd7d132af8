/*
 * Moves an entry or a collection under a target container, optionally renaming it, and returns the
 * new path. Both overloads run the same preconditions, ask storage to do the move, and then build
 * the resulting path from the target parent and the new name. The preconditions check that both
 * paths exist, the structural rules, and the repository features, which differ for moves within
 * one repository and across repositories. They also check delete rights on the source and, only
 * when the parent changes, add rights on the target.
 */
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class MoveOperation : ResourceOperation, IMoveOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly ISecurity _securityService;

        public MoveOperation
        (
            ILogger logger, IStorageService storage, IAuthorizationService authorizationService
            , IReadAccessControlList readAccessControlList
            , ISecurity securityService
        ) : base(logger, storage)
        {
            _authorizationService = authorizationService;
            _readAccessControlList = readAccessControlList;
            _securityService = securityService;
        }

        async Task<EntryPath> IMoveOperation.RunAsync
        (
            IUserInfo currentUser,
            EntryPath sourcePath,
            ContainerPath targetParentPath,
            string targetResourceName,
            bool overWrite,
            string tempLocation
        )
        {
            await RunPreConditions(currentUser, sourcePath, targetParentPath);

            await Storage.MoveAsync(sourcePath, targetParentPath, targetResourceName, tempLocation);

            // The new path is built from the target parent and the name, not read back from
            // storage.
            return targetParentPath.AppendEntryName(targetResourceName);
        }

        async Task<ContainerPath> IMoveOperation.RunAsync
        (
            IUserInfo currentUser,
            ContainerPath sourcePath,
            ContainerPath targetParentPath,
            string targetResourceName,
            bool overWrite,
            string tempLocation
        )
        {
            await RunPreConditions(currentUser, sourcePath, targetParentPath);

            await Storage.MoveAsync(sourcePath, targetParentPath, targetResourceName, tempLocation);

            return targetParentPath.AppendCollectionName(targetResourceName);
        }

        private async Task RunPreConditions(IUserInfo currentUser, ResourcePath sourcePath, ContainerPath targetParentPath)
        {
            // Only NotExists fails here. Both the source and the target parent must exist, and
            // each failure reports its own path in the message.
            if (await Storage.IsExistsAsync(sourcePath) == ExistResult.NotExists)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Properties.Resources.ResourceNotFound + " " + sourcePath.Value);

            if (await Storage.IsExistsAsync(targetParentPath) == ExistResult.NotExists)
                throw new ObrorenException(System.Net.HttpStatusCode.NotFound, Properties.Resources.ResourceNotFound + " " + targetParentPath.Value);

            var sourceParent = sourcePath.ParentPath();

            // A source with no parent path cannot be moved.
            if (sourceParent == null)
                throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.ResourceTypeCannotBeMoved);

            // Moving into the root container is refused with Forbidden.
            if (targetParentPath.IsRootPath())
                throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, AppErrorCode.RootForlderMoveError, Properties.Resources.UnsupportedOperationOnRoot);

            // A collection cannot be moved into itself or into any of its descendants, because it
            // would then contain itself. For example, moving collection A under A's child B gives
            // Conflict.
            if (sourcePath.IsCollectionPath && targetParentPath.IsEqualOrSubResourceOf((ContainerPath)sourcePath))
                throw new ObrorenException(System.Net.HttpStatusCode.Conflict, Properties.Resources.TargetPathIsCannotBeIntheSourcePath);

            // Within one repository, a collection needs the Move feature and an entry needs Copy.
            // Across repositories, the source root needs MigrateAndDelete for a collection or
            // MigrateOnly for an entry, and the target needs the matching folder or document
            // migration-target feature.
            if (sourcePath.IsInSameRepo(targetParentPath))
            {
                if (!Storage.IsRepositorySupport(sourcePath.GetRoot(), sourcePath.IsCollectionPath ? RepositoryFeature.Move : RepositoryFeature.Copy))
                    throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.ResourceTypeCannotBeMoved);
            }
            else
            {
                if (!Storage.IsRepositorySupport(sourcePath.GetRoot(), sourcePath.IsCollectionPath ? RepositoryFeature.MigrateAndDelete : RepositoryFeature.MigrateOnly))
                    throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.ResourceTypeCannotbeDeleted);
                // The target check is given the target parent path itself, not its root.
                if (!Storage.IsRepositorySupport(targetParentPath, sourcePath.IsCollectionPath ? RepositoryFeature.MigrateFolderTarget : RepositoryFeature.MigrateDocumentTarget))
                    throw new ObrorenException(System.Net.HttpStatusCode.PreconditionFailed, AppErrorCode.OperationNotSupported, Properties.Resources.ChildDocumentCannotBeCreatedInThisResourceType);
            }

            // Moving out of the source always needs the Delete privilege on the source, with no
            // administrative exemption.
            await CheckSourceMoveRight(currentUser, sourcePath);

            // When the source's parent equals the target, the move is only a rename, and the Add
            // check on the target is skipped.
            if (!sourceParent.Equals(targetParentPath))
                await CheckTargetRight(currentUser, sourcePath, targetParentPath);
        }

        private async Task CheckSourceMoveRight(IUserInfo currentUser, ResourcePath sourcePath)
        {
            if (await _authorizationService.HasRightAsync(currentUser, sourcePath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.Delete))
                return;

            throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, AppErrorCode.AccessForbiddenForMoveError, sourcePath.IsCollectionPath ? Properties.Resources.AccessForbiddenForMovingFolder : Properties.Resources.AccessForbiddenForMovingDocument);
        }

        private async Task CheckTargetRight(IUserInfo currentUser, ResourcePath sourcePath, ContainerPath targetPath)
        {
            // Holders of an administrative role skip only this Add check on the target; the Delete
            // check on the source still applies to them.
            if (_securityService.HasAdministrativeRole(currentUser))
                return;

            if (await _authorizationService.HasRightAsync(currentUser, targetPath, GetOwnerAsync, _readAccessControlList.ReadResourceAclAsync, Privileges.Add))
                return;

            throw new ObrorenException(System.Net.HttpStatusCode.Forbidden, AppErrorCode.RootForlderMoveError, Properties.Resources.AccessForbiddenForAddOnTarget);
        }
    }
}
