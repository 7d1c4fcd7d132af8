/*
 * Checks in a checked-out workspace item by publishing its workspace copy as a new version and
 * then releasing the checkout lock. RunAsync first requires that the repository root supports
 * workspaces, and then that a lock exists and was taken for checkout. It then reads the version
 * list to derive the next number, resolves the resource, publishes, unlocks, and returns the entry
 * path with a '?version=' suffix. Publishing happens before unlocking, so if publishing throws,
 * the checkout lock stays in place.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

/// <summary>
/// Operation to check in a workspace item. 
/// </summary>
public sealed class CheckInOperation : ResourceOperation, ICheckInOperation
{
    /// <summary>
    /// Collaborating operations injected through the constructor. Each step of RunAsync delegates
    /// to one of them, and Storage comes from the base class.
    /// </summary>
    private readonly IGetResourceOperation _getResourceOperation;
    private readonly IGetLockInfoOperation _getLockInfoOperation;
    private readonly IUnlockOperation _unlockOperation;
    private readonly IGetVersionsOperation _getVersionsOperation;

    public CheckInOperation(ILogger logger, IStorageService storage, IGetLockInfoOperation getLockInfoOperation,  IUnlockOperation unlockOperation, IGetVersionsOperation getVersionsOperation, IGetResourceOperation getResourceOperation) : base(logger, storage)
    {
        _getLockInfoOperation = getLockInfoOperation;
        _unlockOperation = unlockOperation;
        _getVersionsOperation = getVersionsOperation;
        _getResourceOperation = getResourceOperation;
    }

    public async Task<string> RunAsync(IUserInfo currentUser, EntryPath entryPath, CancellationToken cancellationToken)
    {
        // Checked first, so an unsupported repository fails with 412 before any lock or version
        // lookup is made.
        if(!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.Workspace))
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.CustomCommand, Resources.UnlockUnavailale);
        }
        ILockInfo? lockInfo = await _getLockInfoOperation.RunAsync(currentUser, entryPath);
        // No lock info means the item is not checked out, which is reported as 412 Precondition
        // Failed.
        if (lockInfo is null)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.CannotProcess, Resources.ResourceTypeCannotBeCheckOut);
        }
        // A lock that was not taken for checkout is rejected too, so only a checkout lock can be
        // checked in.
        if (!lockInfo.ForCheckOut)
        {
            throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.CannotProcess, Resources.ResourceLockedCheckoutResourceCanbeCheckIn);
        }

        // Stays Empty when the version list is empty, which makes the new version
        // VersionNumber.First below.
        var lastVersionNumber = VersionNumber.Empty;
        // Check if the resource has no content and no version history. In that case this is the first version operation
        var versionInfos = await _getVersionsOperation.RunAsync(currentUser, entryPath);
        if (versionInfos.Count > 0)
        {
            // The last entry of Values is taken as the current version; ^1 indexes from the end.
            lastVersionNumber = versionInfos.Values[^1].VersionNumber;
        }

        // The resource lookup returns a result value. Match runs the lambda on success; on failure
        // the error is thrown as-is, so the caller sees the original exception.
        return await (await _getResourceOperation.RunAsync(currentUser, entryPath)).Match<IResourceInfo, Task<string>>(async resourceInfo =>
        {
            // True only for an item with zero content length and exactly one version entry
            // numbered First or Empty. Its negation is passed as the last argument of
            // PublishWorkspaceCopyAsync.
            var hasNoVersionHistory =
                resourceInfo.ContentLength == 0 &&
              versionInfos.Count == 1 &&
              (lastVersionNumber == VersionNumber.First || lastVersionNumber == VersionNumber.Empty);

            // With no prior version the result is VersionNumber.First; otherwise the minor part of
            // the last version number is incremented.
            var newVersionNumber = lastVersionNumber.IsEmpty()
              ? VersionNumber.First
              : lastVersionNumber.IncrementMinor();

            await Storage.PublishWorkspaceCopyAsync(entryPath, newVersionNumber, currentUser.UserId(), string.Empty, string.Empty, !hasNoVersionHistory);
            // Uses the token of the checkout lock fetched at the start. This call runs only after
            // publishing has completed.
            await _unlockOperation.RunAsync(currentUser, entryPath, lockInfo.Locktoken, cancellationToken);
            // To make sure that the caller uses the correct version number we return the version number
            return entryPath.Value + "?version=" + newVersionNumber.ToString();
        }, ex => throw ex);
    }
}
