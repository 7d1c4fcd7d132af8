/*
 * Passes the three listing calls of IGetSubResourcesOperation to an inner implementation and
 * re-yields each path it streams, while the other constructor dependencies go to the
 * OperationWrapper base. Each method is an async iterator, so the inner call starts only when the
 * caller begins enumerating.
 */
using System.Runtime.CompilerServices;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetSubResourcesWrapper : OperationWrapper, IGetSubResourcesOperation
{
    /// <summary>
    /// Inner operation that does the listing; each interface method delegates to it unchanged.
    /// </summary>
    private readonly IGetSubResourcesOperation _instance;

    public GetSubResourcesWrapper(
        ILogger logger,
        IActivityListener activityListener,
        IGetSubResourcesOperation instance,
        ActionQueue actionQue,
        IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    /// <summary>
    /// Callers reach this explicit implementation only through an IGetSubResourcesOperation
    /// reference. The attribute lets a token passed with WithCancellation reach the inner stream.
    /// </summary>
    async IAsyncEnumerable<ContainerPath> IGetSubResourcesOperation.GetSubContainersAsync(
        IUserInfo currentUser,
        ContainerPath containerPath,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var item in this._instance.GetSubContainersAsync(currentUser, containerPath, cancellationToken))
        {
            yield return item;
        }
    }

    async IAsyncEnumerable<EntryPath> IGetSubResourcesOperation.GetSubEntriesAsync(
        IUserInfo currentUser,
        ContainerPath containerPath,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var item in this._instance.GetSubEntriesAsync(currentUser, containerPath, cancellationToken))
        {
            yield return item;
        }
    }

    /// <summary>
    /// Items pass through in the inner order without filtering, so an empty or throwing inner
    /// stream reaches the caller as it is.
    /// </summary>
    async IAsyncEnumerable<ResourcePath> IGetSubResourcesOperation.GetSubResourcesAsync(
        IUserInfo currentUser,
        ContainerPath containerPath,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var item in this._instance.GetSubResourcesAsync(currentUser, containerPath, cancellationToken))
        {
            yield return item;
        }
    }
}
