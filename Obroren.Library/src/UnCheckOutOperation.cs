/*
 * Undoes a checkout by removing the lock that the checkout placed on an entry. It reads the
 * current lock and requires it to exist and to be a checkout lock. It then hands the lock's own
 * token to the unlock operation and returns the resource info read afterwards.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading.Tasks;

using Resources = Obroren.Base.Properties.Resources;
namespace Obroren.Library.DataLayer.Operations;

public sealed class UnCheckOutOperation : ResourceOperation, IUnCheckOutOperation
{
    private readonly IGetResourceInfoOperation _getResourceOperation;
    private readonly IUnlockOperation _unlockOperation;
    private readonly IGetLockInfoOperation _getLockInfoOperation;

    public UnCheckOutOperation(ILogger logger, IStorageService storage, IGetResourceInfoOperation getResourceOperation, IUnlockOperation unlockOperation, IGetLockInfoOperation getLockInfoOperation)
        : base(logger, storage)
    {
        _getResourceOperation = getResourceOperation;
        _unlockOperation = unlockOperation;
        _getLockInfoOperation = getLockInfoOperation;
    }

    async Task<IResourceInfo> IUnCheckOutOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
    {
        var lockInfo = await _getLockInfoOperation.RunAsync(currentUser, entryPath);
        // No lock at all answers 403 with ResourceNotLockedError.
        if (lockInfo == null)
            throw new ObrorenException(HttpStatusCode.Forbidden, AppErrorCode.ResourceNotLockedError, Resources.ResourceNotLocked);

        // An ordinary lock that was not taken for a checkout is refused with 412, so this path
        // cannot release it.
        if (!lockInfo.ForCheckOut)
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.LockedResourceCannotbeCheckoutError, Resources.LockedResourceCannotbeUnCheckout);

        // The token comes from the stored lock, so the caller never supplies one; whatever checks
        // the unlock operation makes still apply.
        await _unlockOperation.RunAsync(currentUser, entryPath, lockInfo.Locktoken);

        return (await _getResourceOperation.InternalRunAsync(entryPath)).ValueOrThrow();
    }
}
