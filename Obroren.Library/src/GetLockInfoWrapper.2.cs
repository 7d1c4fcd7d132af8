/*
 * Forwards lock-info queries for containers, entries and resources to the wrapped operation. Each
 * path type has its own explicit interface overload, and none of them records activity or uses the
 * action queue.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class GetLockInfoWrapper : OperationWrapper, IGetLockInfoOperation
    {
        private readonly IGetLockInfoOperation _instance;

        public GetLockInfoWrapper(ILogger logger, IActivityListener activityListener, IGetLockInfoOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation)
            : base(logger, activityListener, actionQue, getResourceOperation) =>
            _instance = instance;

        /// <summary>
        /// Each overload calls the inner overload for the same path type, chosen by the argument's
        /// static type. The inner ILockInfo is returned as is.
        /// </summary>
        async Task<ILockInfo> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, ContainerPath containerPath) =>
            await _instance.RunAsync(currentUser, containerPath);

        async Task<ILockInfo> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath) =>
            await _instance.RunAsync(currentUser, entryPath);

        async Task<ILockInfo> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath) =>
            await _instance.RunAsync(currentUser, resourcePath);
    }
}
