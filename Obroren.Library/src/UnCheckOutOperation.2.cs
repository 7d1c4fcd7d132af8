/*
 * Undoes a check-out. It reads the entry's lock and refuses with 403 if there is none, or with 412
 * if the lock is a plain editing lock rather than a check-out. Otherwise it releases the lock
 * through the unlock operation using the lock's own token, then returns the re-read resource.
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

public sealed class UnCheckOutOperation : ResourceOperation, IUnCheckOutOperation
{
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IUnlockOperation _unlockOperation;
    private readonly IGetLockInfoOperation _getLockInfoOperation;

    public UnCheckOutOperation(ILogger logger, IStorageService storage, IGetResourceOperation getResourceOperation,
        IUnlockOperation unlockOperation, IGetLockInfoOperation getLockInfoOperation)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _unlockOperation = unlockOperation;
        _getLockInfoOperation = getLockInfoOperation;
    }

    async Task<IResourceInfo> IUnCheckOutOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        var lockInfo = await _getLockInfoOperation.RunAsync(currentUser, entryPath);

        if (lockInfo is null)
        {
            var errorMessage = Properties.Resources.ResourceNotLocked;
            throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.ResourceIsNotLocked, errorMessage);
        }
        if (!lockInfo.ForCheckOut)
        {
            var errorMessage = Properties.Resources.LockedResourceCannotbeUnCheckout;
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.ResourceIsLockedForEditing,
                errorMessage);
        }

        // Passing the lock's stored token lets the caller undo a check-out without supplying the
        // token. The unlock operation still runs its own support, lock-holder and lock-root
        // checks, and it runs here with no cancellation.
        await _unlockOperation.RunAsync(currentUser, entryPath, lockInfo.Locktoken, CancellationToken.None);
        return (await _getResourceOperation.RunAsync(entryPath)).ValueOrThrow();
    }
}
