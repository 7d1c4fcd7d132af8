/*
 * Checks out a document for the current user. It first confirms that the repository root supports
 * locking and that no other user holds a lock. It then takes a lock through the injected lock
 * operation, creates a workspace copy in storage, and returns the entry path with a fixed version
 * query appended. Lock lookup and locking are two separate injected operations, so the ownership
 * check must run before the lock is requested.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Base.Properties;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    /// <summary>
    /// Checks out a document.
    /// </summary>
    public sealed class CheckOutOperation : ResourceOperation, ICheckOutOperation
    {
        private readonly ILockOperation _lockOperation;
        private readonly IGetLockInfoOperation _getLockInfoOperation;

        public CheckOutOperation(ILogger logger, IStorageService storage,
                                 IGetLockInfoOperation getLockInfoOperation,
                                 ILockOperation lockOperation) : base(logger, storage)
        {
            _getLockInfoOperation = getLockInfoOperation;
            _lockOperation = lockOperation;
        }

        async Task<string> ICheckOutOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath, CancellationToken cancellationToken)
        {
            if (!Storage.IsRepositorySupport(entryPath.GetRoot(), RepositoryFeature.Lock))
            {
                throw new ObrorenException(
                    HttpStatusCode.PreconditionFailed,
                    AppErrorCode.OperationNotSupportedByResource,
                    Resources.LockOperationUnSupported);
            }

            // A null result means there is no lock. A lock held by the same user, compared with
            // IsNameEquals, lets checkout go ahead, so repeating a checkout by the lock holder
            // does not fail.
            ILockInfo? lockInfo = await _getLockInfoOperation.RunAsync(currentUser, entryPath);

            if (lockInfo != null &&
                !currentUser.IsNameEquals(lockInfo.UserName))
            {
                throw new ObrorenException(
                    HttpStatusCode.Forbidden,
                    AppErrorCode.ResourceLockedBySomeoneElse,
                    Resources.ResourceLockedBySomeoneElse);
            }

            return await CheckOutAsync(currentUser, entryPath, cancellationToken);
        }

        private async Task<string> CheckOutAsync(IUserInfo user,
                                                    EntryPath entryPath,
                                                    CancellationToken cancellationToken)
        {
                // The lock is taken before the workspace copy is created, so a lock call that
                // throws stops the checkout before anything is copied.
                await _lockOperation.RunAsync(user, entryPath, string.Empty, true, 0, LockDepth.Deep, cancellationToken);
                await Storage.CreateWorkspaceCopyAsync(entryPath, null);

                return entryPath?.ToString() + "?version=000.000.000";
        }
    }
}
