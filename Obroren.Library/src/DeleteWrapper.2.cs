/*
 * Decorates a delete operation. The wrapped instance does the delete, and only after it returns is
 * the removal written as a user activity and queued as a resource-removed action, using the
 * inherited ActivityListener and ActionQue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class DeleteWrapper : OperationWrapper, IDeleteOperation
    {
        private readonly IDeleteOperation _instance;

        public DeleteWrapper(ILogger logger, IActivityListener activityListener, IDeleteOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation)
            : base(logger, activityListener, actionQue, getResourceOperation) =>
            _instance = instance;

        async Task<Guid> IDeleteOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath, CancellationToken cancellationToken)
        {
            // If the inner delete throws, the exception propagates, so neither the activity nor
            // the queued action is recorded.
            var resourceId = await _instance.RunAsync(currentUser, resourcePath, cancellationToken);
            
            ActivityListener.WriteActivity(currentUser, resourceId, resourcePath, UserAction.Delete, DateTime.UtcNow, string.Empty);
            // Only the id and path come from the delete. The other ResourceInfo fields are set to
            // DateTime.MinValue, false, 0, empty strings or VersionNumber.Empty.
            ActionQue.Enqueue(UserAction.ResourceRemoved, new ResourceInfo(resourceId, resourcePath, DateTime.MinValue, DateTime.MinValue, false, false, 0L, string.Empty, string.Empty, VersionNumber.Empty));
            
            return resourceId;
        }
    }
}
