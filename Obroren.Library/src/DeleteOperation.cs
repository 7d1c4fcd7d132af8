/*
 * Deletes a single entry or a whole collection after checking storage feature support, looking the
 * resource up, and confirming the caller's Delete privilege. A collection below repository level
 * is emptied bottom-up: each entry goes through entry deletion with its own rights check, each
 * sub-collection recurses, and the collection itself is removed last. A repository root is removed
 * in one storage call. Both paths return the id read before deletion and wrap failures other than
 * ObrorenException in a generic exception. Helpers that build per-user trash names are also kept
 * here.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Extensions;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Constants = Obroren.Base.Constants;
using SpecialFolderNames = Obroren.Base.Constants.SpecialFolderNames;

namespace Obroren.Library.DataLayer.Operations;

public sealed class DeleteOperation : ResourceOperation, IDeleteOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;
    private readonly IGetResourceInfoOperation _getResourceOperation;
    private readonly IReadAccessControlList _readAccessControlList;

    public DeleteOperation(
        ILogger logger,
        IStorageService storage,
        IAuthorizationService authorizationService,
        IGetResourceInfoOperation getResourceOperation,
        IGetSubResourcesOperation getSubResourcesOperation,
        IReadAccessControlList readAccessControlList) : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _getResourceOperation = getResourceOperation;
        _getSubResourcesOperation = getSubResourcesOperation;
        _readAccessControlList = readAccessControlList;
    }
    
    /// <summary>
    /// Collection paths go to the recursive container deletion with the cancellation token; entry
    /// paths go to single-entry deletion, which takes no token.
    /// </summary>
    async Task<Guid> IDeleteOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, CancellationToken cancellationToken)
    {
        return resourcePath.IsCollectionPath
            ? await RunAsync(currentUser, new ContainerPath(resourcePath.Value), cancellationToken)
            : await RunAsync(currentUser, new EntryPath(resourcePath.Value)) ;
    }
    
    private async Task<Guid> RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        try
        {
            // check repository feature
            // check feature support
            if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.DeleteEntry))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceTypeCannotbeDeleted,
                    Resources.ResourceTypeCannotbeDeleted);
            }

            // The id is captured before the rights check and the deletion so it can still be
            // returned once the entry is gone.
            var getResourceInfoResult = await _getResourceOperation.InternalRunAsync(entryPath);

            // A failed lookup is rethrown here. A ObrorenException keeps its status; anything
            // else becomes EntryDeleteError.
            var entryId = getResourceInfoResult.Match(r => r.Id,
                ex => throw ex);

            if (!await _authorizationService.HasRightAsync(currentUser, entryPath, GetOwnerAsync,
                    _readAccessControlList.ReadResourceAclAsync, Privileges.Delete))
            {
                throw new ObrorenException(HttpStatusCode.Forbidden,
                    Resources.AccessForbiddenForDeletingResource);
            }

            await Storage.DeleteFileAsync(entryPath);


            return entryId;
        }
        catch (ObrorenException)
        {
            // ObrorenException passes unchanged so its HTTP status and error code reach the
            // caller. Any other exception is wrapped with the original kept as the inner
            // exception.
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception(Resources.EntryDeleteError, ex);
        }
    }

    private async Task<Guid> RunAsync(IUserInfo currentUser, ContainerPath containerPath,
        CancellationToken cancellationToken)
    {
        try
        {
            // The top root path is refused before anything else, including the feature check.
            if (containerPath.IsRootPath())
            {
                throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.RootFolderCannotbeDeleted,
                    Resources.RootFolderCannotbeDeleted);
            }

            // check repository feature
            // check feature support
            if (!Storage.IsRepositorySupport(containerPath, RepositoryFeature.DeleteContainer))
            {
                throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceTypeCannotbeDeleted,
                    Resources.ResourceTypeCannotbeDeleted);
            }

            var getResourceInfoResult = await _getResourceOperation.InternalRunAsync(containerPath);

            var containerId = getResourceInfoResult.Match(r => r.Id,
                ex => throw ex);

            if (!await _authorizationService.HasRightAsync(currentUser, containerPath, GetOwnerAsync,
                    _readAccessControlList.ReadResourceAclAsync, Privileges.Delete))
            {
                throw new ObrorenException(HttpStatusCode.Forbidden,
                    Resources.AccessForbiddenForDeletingResource);
            }

            // A repository root is removed with one storage call and no per-entry privilege
            // checks, unless its name is listed in NotDeleteableRepos.
            if (containerPath.IsRepoRoot())
            {
                if (containerPath.IsRootPath(SpecialFolderNames.NotDeleteableRepos))
                {
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed,
                        Resources.CannotDeleteRequiredRepos);
                }

                await Storage.DeleteCollectionAsync(containerPath);
            }
            else
            {
                // Entries are deleted before sub-collections and the collection last, so the
                // collection is empty when removed. A failure part way stops the walk, and this
                // method does not restore children already deleted. Entry calls take no token, so
                // cancellation reaches only the enumerations and the recursive container calls.
                await foreach (var entry in _getSubResourcesOperation.GetSubEntriesAsync(currentUser, containerPath, cancellationToken))
                {
                    // To ensure proper authorization check
                    await RunAsync(currentUser, entry);
                }
                
                // Subfolders recurse. A non-Obroren error gets wrapped again as FolderDeleteError
                // at each enclosing level.
                await foreach (var container in _getSubResourcesOperation.GetSubContainersAsync(currentUser, containerPath, cancellationToken))
                {
                    await RunAsync(currentUser, container, cancellationToken);
                }

                await Storage.DeleteCollectionAsync(containerPath);
            }

            // The id comes from the lookup made before any child was deleted.
            return containerId;
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception(Resources.FolderDeleteError, ex);
        }
    }

    /// <summary>
    /// Returns the caller's folder under the trash root, named by user id, and creates it first
    /// when it does not exist.
    /// </summary>
    private async Task<ContainerPath> GetUserTrashPathAsync(IUserInfo currentUser)
    {
        var userTrashFolder = Constants.RootContainers.Trash.AppendCollectionName(currentUser.UserId());
        if (!await Storage.IsCollectionExistsAsync(userTrashFolder))
        {
            await Storage.CreateCollectionAsync(userTrashFolder);
        }

        return userTrashFolder;
    }
    /// <summary>
    /// Draws fresh random names until one does not yet exist in the trash folder; the loop has no
    /// upper bound.
    /// </summary>
    private async Task<EntryPath> GetTrashEntryPathAsync(ContainerPath trashPath, string resourceName)
    {
        EntryPath retVal;
        do
        {
            retVal = trashPath.AppendEntryName(MakeUniqueName(resourceName));
        }
        while (await Storage.IsEntryExistsAsync(retVal));

        return retVal;
    }

    /// <summary>
    /// Path.GetRandomFileName gives a random name with an eight-character part and a
    /// three-character extension. Its dot is removed, so report.pdf becomes report.pdf, then a dot,
    /// eleven random characters and .trash.
    /// </summary>
    private static string MakeUniqueName(string resourceName)
    {
        return $"{resourceName}.{Path.GetRandomFileName().Replace(".", "")}.trash";
    }
}
