/*
 * Passes description requests straight to the wrapped operation. Unlike the delete and content
 * wrappers, it records no activity and queues nothing.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class GetDescriptionWrapper : OperationWrapper, IGetDescriptionOperation
    {
        private readonly IGetDescriptionOperation _instance;

        public GetDescriptionWrapper(ILogger logger, IActivityListener activityListener, IGetDescriptionOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation)
            : base(logger, activityListener, actionQue, getResourceOperation) =>
            _instance = instance;

        /// <summary>
        /// Returns the inner result unchanged, and any exception from the inner call reaches the
        /// caller.
        /// </summary>
        async Task<string> IGetDescriptionOperation.RunAsync(IUserInfo currentUser, ResourcePath resourePath) =>
            await _instance.RunAsync(currentUser, resourePath);
    }
}
