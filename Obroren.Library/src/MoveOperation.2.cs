/*
 * Moves a document or folder under a new parent with a new name, after a chain of checks shared by
 * both item kinds. Each RunAsync overload calls RunPreConditions, asks storage to move the item
 * using a temporary location, and returns the new path built from the target parent and name. The
 * preconditions run existence checks, structural rules, repository feature checks and finally
 * rights, so a 404 or 412 is reported before a 403. Moves within one repository need move support,
 * and moves across repositories need delete support at the source and create support at the
 * target.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Properties = Obroren.Base.Properties;

namespace Obroren.Library.DataLayer.Operations;

public sealed class MoveOperation : ResourceOperation, IMoveOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly ISecurity _securityService;

    public MoveOperation(
        ILogger logger, 
        IStorageService storage,
        IAuthorizationService authorizationService,
        IReadAccessControlList readAccessControlList,
        ISecurity securityService) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
        _securityService = securityService;
    }

    /// <summary>
    /// Document move. The returned EntryPath is the target parent with targetResourceName appended
    /// as an entry name.
    /// </summary>
    async Task<EntryPath> IMoveOperation.RunAsync(
        IUserInfo currentUser,
        EntryPath sourcePath,
        ContainerPath targetParentPath,
        string targetResourceName, bool overWrite, 
        string tempLocation)
    {
        await RunPreConditions(
            currentUser, sourcePath, 
            targetParentPath);

        await Storage.MoveAsync(
            sourcePath, 
            targetParentPath, targetResourceName, tempLocation);

        return targetParentPath.AppendEntryName(targetResourceName);
    }

    /// <summary>
    /// Folder counterpart of the document move. The name is appended as a collection, so the result
    /// is a ContainerPath.
    /// </summary>
    async Task<ContainerPath> IMoveOperation.RunAsync(
        IUserInfo currentUser,
        ContainerPath sourcePath,
        ContainerPath targetParentPath,
        string targetResourceName, bool overWrite,
        string tempLocation)
    {
        await RunPreConditions(currentUser, sourcePath, targetParentPath);

        await Storage.MoveAsync(
            sourcePath, 
            targetParentPath, 
            targetResourceName, 
            tempLocation);

        return targetParentPath.AppendCollectionName(targetResourceName);
    }

    private async Task RunPreConditions(
        IUserInfo currentUser,
        ResourcePath sourcePath, 
        ContainerPath targetParentPath)
    {
        var exists = await Storage.IsExistsAsync(sourcePath);

        if (exists == ExistResult.NotFound)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                Properties.Resources.ResourceNotFound + " " + sourcePath.Value);
        }

        exists = await Storage.IsExistsAsync(targetParentPath);

        if (exists == ExistResult.NotFound)
        {
            throw new ObrorenException(HttpStatusCode.NotFound,
                Properties.Resources.ResourceNotFound + " " + targetParentPath.Value);
        }

        // A source without a parent cannot be moved and gives 412.
        var sourceParent = sourcePath.ParentPath();
        if (sourceParent == null)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                AppErrorCode.FeatureNotSupported, Properties.Resources.ResourceTypeCannotBeMoved);
        }

        // Nothing may be moved directly into the root; this is answered with 403
        // OperationNotAllowedOnTarget.
        if (targetParentPath.IsRootPath())
        {
            throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.OperationNotAllowedOnTarget,
                Properties.Resources.UnsupportedOperationOnRoot);
        }

        // Stops a folder from moving into itself or into a descendant. Moving folder A into A, or
        // into A's child B, gives 409.
        if (sourcePath.IsCollectionPath 
            && targetParentPath.IsEqualOrSubResourceOf((ContainerPath)sourcePath))
        {
            throw new ObrorenException(HttpStatusCode.Conflict,
                Properties.Resources.TargetPathIsCannotBeIntheSourcePath);
        }

        // Within one repository, only the move feature for the item kind is needed.
        if (sourcePath.IsInSameRepo(targetParentPath))
        {
            if (!Storage.IsRepositorySupport(
                    sourcePath.GetRoot(),
                    sourcePath.IsCollectionPath
                        ? RepositoryFeature.MoveFolder
                        : RepositoryFeature.MoveDocument))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.FeatureNotSupported, Properties.Resources.ResourceTypeCannotBeMoved);
            }
        }
        else
        {
            // Across repositories the move acts as a delete plus a create. The source must allow
            // deleting the item kind, and the target must allow creating it.
            if (!Storage.IsRepositorySupport(
                    sourcePath.GetRoot(),
                    sourcePath.IsCollectionPath
                        ? RepositoryFeature.DeleteFolder
                        : RepositoryFeature.DeleteDocument))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.FeatureNotSupported, Properties.Resources.ResourceTypeCannotbeDeleted);
            }

            if (!Storage.IsRepositorySupport(
                    targetParentPath,
                    sourcePath.IsCollectionPath
                    ? RepositoryFeature.CreateFolder
                    : RepositoryFeature.CreateDocument))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                    AppErrorCode.FeatureNotSupported, Properties.Resources.ChildDocumentCannotBeCreatedInThisResourceType);
            }
        }

        // Rights are checked last, and the source needs the rename right for its kind.
        await CheckSourceMoveRight(currentUser, sourcePath);

        // The target's create right is checked only when the parent changes. A rename within the
        // same folder needs only the rename right.
        if (!sourceParent.Equals(targetParentPath))
        {
            await CheckTargetRight(currentUser, sourcePath, targetParentPath);
        }
    }

    /// <summary>
    /// Folders need RenameFolder and files need RenameFile. A denial is 403 MoveNotAllowed with a
    /// message for the item kind.
    /// </summary>
    private async Task CheckSourceMoveRight(IUserInfo currentUser, ResourcePath sourcePath)
    {
        var userAction = sourcePath.IsCollectionPath 
            ? UserAction.RenameFolder 
            : UserAction.RenameFile;

        if (await _authorizationService.HasRightAsync(
                currentUser, sourcePath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, userAction))
        {
            return;
        }

        throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.MoveNotAllowed,
            sourcePath.IsCollectionPath
                ? Properties.Resources.AccessForbiddenForMovingFolder
                : Properties.Resources.AccessForbiddenForMovingDocument);
    }

    /// <summary>
    /// Administrators skip this check entirely, though they still go through CheckSourceMoveRight.
    /// Other users need CreateFolder or CreateFile on the target parent.
    /// </summary>
    private async Task CheckTargetRight(
        IUserInfo currentUser, 
        ResourcePath sourcePath, 
        ContainerPath targetPath)
    {
        if (_securityService.HasAdministrativeRole(currentUser))
        {
            return;
        }

        var userAction = sourcePath.IsCollectionPath 
            ? UserAction.CreateFolder 
            : UserAction.CreateFile;

        if (await _authorizationService.HasRightAsync(
                currentUser, targetPath, GetOwnerAsync,
                _readAccessControlList.ReadResourceAclAsync, userAction))
        {
            return;
        }

        throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.OperationNotAllowedOnTarget,
            Properties.Resources.AccessForbiddenForAddOnTarget);
    }
}
