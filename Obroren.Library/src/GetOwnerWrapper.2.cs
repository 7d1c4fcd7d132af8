/*
 * Passes owner lookups for a resource path straight to the wrapped operation. It records no
 * activity and queues no action.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class GetOwnerWrapper : OperationWrapper, IGetOwnerOperation
    {
        private readonly IGetOwnerOperation _instance;

        public GetOwnerWrapper(ILogger logger, IActivityListener activityListener, IGetOwnerOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation)
            : base(logger, activityListener, actionQue, getResourceOperation) =>
            _instance = instance;

        /// <summary>
        /// Returns the inner UserId unchanged, and inner exceptions propagate to the caller.
        /// </summary>
        async Task<UserId> IGetOwnerOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath) =>
            await _instance.RunAsync(currentUser, resourcePath);
    }
}
