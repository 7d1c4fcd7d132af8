/*
 * Deletes a stored document or folder and returns its id. Before deleting, it checks that the
 * repository supports deletion, resolves the id and checks the caller's delete right. The public
 * entry picks the entry or container branch from the path kind. The container branch refuses the
 * root, and it deletes a repository root in one storage call unless that root is in the protected
 * set. Any other folder has every sub-entry deleted first, then every sub-container recursively,
 * before the folder itself. Both branches let ObrorenException through with its status code and
 * wrap any other failure in a generic error; helpers build per-user trash folders and unique trash
 * names.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using static Obroren.Base.Constants;

namespace Obroren.Library.DataLayer.Operations;

public sealed class DeleteOperation:ResourceOperation, IDeleteOperation
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IGetSubResourcesOperation _getSubResourcesOperation;
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IReadAccessControlList _readAccessControlList;

    public DeleteOperation(
        ILogger logger, IStorageService storage, IAuthorizationService authorizationService, IGetResourceOperation getResourceOperation,
        IGetSubResourcesOperation getSubResourcesOperation, IReadAccessControlList readAccessControlList
    ) :
        base(logger, storage)
    {
        _authorizationService = authorizationService;
        _getResourceOperation = getResourceOperation;
        _getSubResourcesOperation = getSubResourcesOperation;
        _readAccessControlList = readAccessControlList;
    }

    async Task<Guid> IDeleteOperation.RunAsync(
        IUserInfo currentUser
        , ResourcePath resourcePath
        , CancellationToken cancellationToken
    )
    {
        // Collection paths take the recursive folder branch, which is the only one given the
        // cancellation token; entry paths go straight to single-document deletion.
        if (resourcePath.IsCollectionPath)
            return await RunAsync(currentUser, new ContainerPath(resourcePath.Value), cancellationToken);
        else
            return await RunAsync(currentUser, new EntryPath(resourcePath.Value));
    }

    private async Task<Guid> RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        try
        {
            // Support is checked against the entry's root repository, so a repository without
            // DeleteDocument rejects every document in it with 412 before any lookup.
            if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.DeleteDocument))
            {
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed
                    , AppErrorCode.ResourceTypeNotSupported
                    , Base.Properties.Resources.ResourceTypeCannotbeDeleted
                );
            }

            // On success the looked-up Id becomes the return value; on failure the carried
            // exception is rethrown, so a failed lookup stops the delete before authorization
            // runs.
            var id = (await _getResourceOperation
                .RunAsync(entryPath))
                .Match(
                    r => r.Id,
                    ex => throw ex
                );

            // The owner lookup and the ACL reader are handed over as delegates, so the
            // authorization service decides when, or whether, to call them.
            if (!await _authorizationService.HasRightAsync(
                    currentUser
                    , entryPath
                    , GetOwnerAsync
                    , _readAccessControlList.ReadResourceAclAsync
                    , UserAction.Delete
                ))
            {
                throw new ObrorenException(
                    HttpStatusCode.Forbidden
                    , Base.Properties.Resources.AccessForbiddenForDeletingResource
                );
            }

            // Storage deletion happens only after the id was read and the right confirmed, so the
            // returned id is the one read before deletion.
            await Storage.DeleteFileAsync(entryPath);

            return id;
        }
        catch (ObrorenException)
        {
            // ObrorenException passes through untouched so its status code reaches the caller;
            // any other exception is wrapped below with a generic message.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures keep the original as InnerException under the generic entry-delete
            // message and carry no HTTP status code of their own.
            throw new Exception(Base.Properties.Resources.EntryDeleteError, ex);
        }
    }

    private async Task<Guid> RunAsync(
        IUserInfo currentUser
        , ContainerPath containerPath
        , CancellationToken cancellationToken
    )
    {
        try
        {
            // Checked before any storage call, so the root is refused even for a user who holds
            // the delete right.
            if (containerPath.IsRootPath())
                throw new ObrorenException(
                    HttpStatusCode.Forbidden
                    , AppErrorCode.RootFolderCannotbeDeleted
                    , Base.Properties.Resources.RootFolderCannotbeDeleted
                );

            // Unlike the entry branch, support is checked on the container path itself rather than
            // on its root.
            if (!Storage.IsRepositorySupport(containerPath, RepositoryFeature.DeleteFolder))
            {
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed
                    , AppErrorCode.ResourceTypeNotSupported
                    , Base.Properties.Resources.ResourceTypeCannotbeDeleted
                );
            }

            var id = (await _getResourceOperation
                .RunAsync(containerPath))
                .Match(
                    r => r.Id,
                    ex => throw ex
                );

            if (!await _authorizationService.HasRightAsync(
                    currentUser
                    , containerPath
                    , GetOwnerAsync
                    , _readAccessControlList.ReadResourceAclAsync
                    , UserAction.Delete
                ))
            {
                throw new ObrorenException(
                    HttpStatusCode.Forbidden
                    , Base.Properties.Resources.AccessForbiddenForDeletingResource
                );
            }

            // A repository root is removed as one collection without walking its children, and
            // repositories in NotDeleteableRepos give 412 instead. This runs after authorization,
            // so an unauthorized caller sees 403 first.
            if (containerPath.IsRepoRoot())
            {
                if (containerPath.IsRootPath(SpecialFolderNames.NotDeleteableRepos))
                    throw new ObrorenException(
                        HttpStatusCode.PreconditionFailed
                        , Base.Properties.Resources.CannotDeleteRequiredRepos
                    );
                
                await Storage.DeleteCollectionAsync(containerPath, false);
                return id;
            }

            // Entries are deleted before sub-folders, each through the entry branch with its own
            // support, lookup and right checks; an exception from any child aborts the walk and
            // the folder itself is not deleted.
            var subEntries = _getSubResourcesOperation.GetSubEntriesAsync(currentUser, containerPath, cancellationToken);
            await foreach (var subEntry in subEntries)
            {
                await RunAsync(currentUser, subEntry);
            }

            var subFolders = _getSubResourcesOperation.GetSubContainersAsync(currentUser, containerPath, cancellationToken);
            await foreach (var subFolder in subFolders)
            {
                // Each sub-folder repeats the whole container branch, including its own right
                // check, so one forbidden descendant stops the delete with 403.
                await RunAsync(currentUser, subFolder, cancellationToken);
            }

            // Reached only after every listed child was deleted without an exception.
            await Storage.DeleteCollectionAsync(containerPath, false);

            return id;
        }
        catch (ObrorenException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception(Base.Properties.Resources.FolderDeleteError, ex);
        }
    }

    private async Task<ContainerPath> GetUserTrashPathAsync(IUserInfo currentUser)
    {
        // One sub-collection per user id under the Trash root, created on first use when storage
        // reports it missing.
        var userTrashFolder = RootContainers.Trash.AppendCollectionName((string)currentUser.UserId());
        
        if (!await Storage.IsCollectionExistsAsync(userTrashFolder))
            await Storage.CreateCollectionAsync(userTrashFolder);
        
        return userTrashFolder;
    }

    private async Task<EntryPath> GetTrashEntryPathAsync(ContainerPath trashPath, string resourceName)
    {
        EntryPath newPath;
        // Keeps drawing random suffixes until storage reports no entry at the candidate path;
        // there is no retry limit.
        do
        {
            newPath = trashPath.AppendEntryName(MakeUniqueName(resourceName));
        } while (await Storage.IsEntryExistsAsync(newPath));

        return newPath;
    }

    /// <summary>
    /// Path.GetRandomFileName gives eight random characters, a dot and three more; dropping the dot
    /// leaves 11, so "a.txt" becomes "a.txt." plus those 11 characters plus ".trash".
    /// </summary>
    private static string MakeUniqueName(string resourceName) =>
        resourceName + '.' + Path.GetRandomFileName().Replace(".", "") + ".trash";
}
