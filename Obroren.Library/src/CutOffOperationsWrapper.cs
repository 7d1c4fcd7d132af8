/*
 * Wraps cut-off handling. Checks and reads go straight through to the wrapped instance with no
 * bookkeeping. Setting or removing a cut-off first awaits the inner operation, then writes an
 * activity, then enqueues the result. The logged and queued kinds differ: removal logs
 * RemoveCutOff but queues PropertyRemoved, and setting logs MoveToCutOff but queues
 * PropertyModified.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class CutOffOperationsWrapper : OperationWrapper, ICutOffOperations
	{
		ICutOffOperations _instance;
		public CutOffOperationsWrapper(ILogger logger, IActivityListener activityListener, ICutOffOperations instance,
			ActionQueue actionQue, IGetResourceOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		/// <summary>
		/// Returns the inner task without awaiting it, so its result and exceptions reach the
		/// caller directly and no activity is written.
		/// </summary>
		public Task CheckForCutOffAsync(ResourcePath resourcePath, DateTime cutOffDate)
		{
			return _instance.CheckForCutOffAsync(resourcePath, cutOffDate);
		}

		public Task<CutOffProperty> GetCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath)
		{
			return _instance.GetCutOffAsync(currentUser, resourcePath);
		}

		public async Task<IResourceInfo> RemoveCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath, CancellationToken cancellationToken)
		{
			// The cancellation token reaches only the inner call. If that call is cancelled or
			// fails, no activity or queue entry follows.
			var resultInfo = await _instance.RemoveCutOffAsync(currentUser, resourcePath, cancellationToken); // asynchronous operation execution		
			ActivityListener.WriteActivity(currentUser, resultInfo.Id, resultInfo.Path, UserAction.RemoveCutOff, DateTime.UtcNow, string.Empty);
			ActionQue.Enqueue(UserAction.PropertyRemoved, resultInfo);
			return resultInfo;
		}

		public async Task<IResourceInfo> SetCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath, CutOffProperty cutOffProperty, CancellationToken cancellationToken)
		{
			var resultInfo = await _instance.SetCutOffAsync(currentUser, resourcePath, cutOffProperty, cancellationToken); // asynchronous operation execution
			// The detail comes from the requested property rather than from the result, for
			// example {"cutoffDate": <the requested date>}.
			var jsonObject = JsonConvert.SerializeObject(new { cutoffDate = cutOffProperty.CutOffDate });
			ActivityListener.WriteActivity(currentUser, resultInfo.Id, resultInfo.Path, UserAction.MoveToCutOff, DateTime.UtcNow, jsonObject);
			ActionQue.Enqueue(UserAction.PropertyModified, resultInfo);
			return resultInfo;
		}
	}
}
