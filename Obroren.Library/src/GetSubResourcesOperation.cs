/*
 * Streams the direct children of a container (sub-containers, entries, or both) after checking
 * that the current user may list it. Each of the three interface methods runs the same rights
 * check and then passes items straight through from storage. Because they are async iterators, the
 * check runs on the first MoveNextAsync, not when the method is called. The check refuses
 * repositories without the List feature, lets root and read-granted roots through, and otherwise
 * asks the authorization service for read rights.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetSubResourcesOperation : ResourceOperation, IGetSubResourcesOperation
{
    public GetSubResourcesOperation(
        ILogger                   logger,
        IStorageService           storage,
        IAuthorizationService     authorizationService,
        IReadAccessControlList    readAccessControlList,
        IGetResourceOperation     getResourceOperation)
        : base(logger, storage)
    {
        _authorizationService = authorizationService;
        _readAccessControlList = readAccessControlList;
        _getResourceOperation = getResourceOperation;
    }

    #region IGetSubResourcesOperation

    /// <summary>
    /// Explicit interface implementation, so this is reachable only through
    /// IGetSubResourcesOperation. Its siblings differ only in which storage enumeration they
    /// forward.
    /// </summary>
    async IAsyncEnumerable<ContainerPath> IGetSubResourcesOperation.GetSubContainersAsync(
        IUserInfo                             currentUser,
        ContainerPath                         containerPath,
        [EnumeratorCancellation]CancellationToken  cancellationToken)
    {
        // Nothing is yielded before this completes, so a denied caller gets the exception on its
        // first MoveNextAsync and sees no items.
        await CheckRightsAsync(currentUser, containerPath);

        // The caller's token reaches storage through the EnumeratorCancellation attribute,
        // including when it is supplied via WithCancellation.
        await foreach (ContainerPath subContainer in Storage.EnumerateSubCollectionsAsync(containerPath, cancellationToken))
        {
            yield return subContainer;
        }
    }

    async IAsyncEnumerable<EntryPath> IGetSubResourcesOperation.GetSubEntriesAsync(
        IUserInfo                             currentUser,
        ContainerPath                         containerPath,
        [EnumeratorCancellation]CancellationToken  cancellationToken)
    {
        await CheckRightsAsync(currentUser, containerPath);

        await foreach (EntryPath entry in Storage.EnumerateSubEntriesAsync(containerPath, cancellationToken))
        {
            yield return entry;
        }
    }

    async IAsyncEnumerable<ResourcePath> IGetSubResourcesOperation.GetSubResourcesAsync(
        IUserInfo                             currentUser,
        ContainerPath                         containerPath,
        [EnumeratorCancellation]CancellationToken  cancellationToken)
    {
        await CheckRightsAsync(currentUser, containerPath);

        await foreach (ResourcePath path in Storage.EnumerateSubItemsAsync(containerPath, cancellationToken))
        {
            yield return path;
        }
    }

    private async Task CheckRightsAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        // Capability comes before permission: a repository that cannot list fails with 403 even
        // for a user who would have read rights.
        if ( ! Storage.IsRepositorySupport(resourcePath.GetRoot(), RepositoryFeature.List))
        {
            throw new ObrorenException(
                HttpStatusCode.Forbidden,
                Base.Properties.Resources.AccessForbiddenForListingResource);
        }

        // List foldres grants
        if (resourcePath.GetRoot().IsRootPath() || resourcePath.GetRoot().IsRootPath(Constants.ReadGrantedPaths))
        {
            // Returning here skips the ACL lookup entirely, so any user may list paths whose root
            // is the root path or matches Constants.ReadGrantedPaths.
            return;
        }

        // The owner lookup and ACL reader are passed as delegates, so the authorization service
        // decides whether and when to call them.
        if ( ! await _authorizationService.HasRightAsync(
                                    currentUser,
                                    resourcePath,
                                    GetOwnerAsync,
                                    _readAccessControlList.ReadResourceAclAsync,
                                    UserAction.Read))
        {
            // Reuses the same 403 message as an unsupported repository, so callers cannot tell the
            // two refusals apart.
            throw new ObrorenException(
                HttpStatusCode.Forbidden,
                Base.Properties.Resources.AccessForbiddenForListingResource);
        }
    }

    #endregion

    #region Private members

    private readonly IAuthorizationService  _authorizationService;
    private readonly IReadAccessControlList _readAccessControlList;
    private readonly IGetResourceOperation _getResourceOperation;

    #endregion
}
