/*
 * Wraps a check-out so that, once the inner operation returns, the entry's resource info is
 * fetched. A CheckOutFile activity with empty detail is then written under its Id. A failed lookup
 * rethrows its exception even though the check-out itself has already completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

/// <summary>
/// Runs the real check-out and logs it. Nothing is queued for check-out.
/// </summary>
public sealed class CheckOutWrapper : OperationWrapper, ICheckOutOperation
{
    private readonly ICheckOutOperation instance;

    public CheckOutWrapper(ILogger logger, IActivityListener activityListener,
        ICheckOutOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger,
        activityListener, actionQue, getResourceOperation)
    {
        this.instance = instance;
    }

    /// <summary>
    /// Implemented explicitly, so callers reach it only through ICheckOutOperation.
    /// </summary>
    async Task<string> ICheckOutOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath,
        CancellationToken cancellationToken)
    {
        // Logging happens only after a successful check-out.
        var result = await instance.RunAsync(currentUser, entryPath, cancellationToken);
        (await GetResourceOperation.RunAsync(entryPath)).Match(resourceInfo =>
        {
            ActivityListener.WriteActivity(currentUser, resourceInfo.Id, entryPath,
                UserAction.CheckOutFile, DateTime.UtcNow, string.Empty);
        }, ex => { throw ex; });
        // The inner operation's string is returned unchanged.
        return result;
    }
}
