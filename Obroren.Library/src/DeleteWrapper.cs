/*
 * Wraps deletion so that, after the inner delete returns the removed resource's id, a Delete
 * activity is written against the requested path and a matching item is enqueued. If the delete
 * throws, nothing is recorded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class DeleteWrapper : OperationWrapper, IDeleteOperation
	{
		IDeleteOperation _instance;
		public DeleteWrapper(ILogger logger, IActivityListener activityListener, IDeleteOperation instance,
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		async Task<Guid> IDeleteOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath,
			CancellationToken cancellationToken)
		{
			var indexId = await _instance.RunAsync(currentUser, resourcePath, cancellationToken); // asynchronous operation execution
			ActivityListener.WriteActivity(currentUser, indexId, resourcePath, UserAction.Delete, DateTime.UtcNow, string.Empty);
			// The inner delete yields only an id, so the queued ResourceInfo is built from that id
			// and the requested path, with its other fields set to minimum dates, false flags,
			// zero and empty values.
			ActionQue.Enqueue(UserAction.Delete, new ResourceInfo(indexId, resourcePath, DateTime.MinValue, DateTime.MinValue, false, false, 0, string.Empty, string.Empty, VersionNumber.Empty));
			return indexId;
		}
	}
}
