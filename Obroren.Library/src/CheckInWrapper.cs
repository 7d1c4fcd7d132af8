/*
 * Decorates a check-in. The wrapped operation runs first, then the resource info is read and a
 * CheckIn action is queued. A CheckInFile activity is then written whose detail holds the returned
 * string as VersionNumber. If the lookup fails, its exception is rethrown after the check-in has
 * already completed, and nothing is queued or logged.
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
	/// <summary>
	/// Runs the wrapped check-in, then queues follow-up work and records an Edit activity.
	/// </summary>
	public sealed class CheckInWrapper : OperationWrapper, ICheckInOperation
	{
		public CheckInWrapper(ILogger logger,
			IActivityListener activityListener,
			ICheckInOperation instance,
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			this.instance = instance;
		}

		public async Task<string> RunAsync(IUserInfo currentUser, EntryPath entryPath,
			CancellationToken cancellationToken)
		{
			// If this throws, no lookup, queueing or activity happens.
			var commitComment = await instance.RunAsync(currentUser, entryPath,
				cancellationToken); // asynchronous operation execution
			var commentResult = commitComment;

			(await GetResourceOperation.InternalRunAsync(entryPath)).Match(
				resourceInfo =>
				{
					// Only this single CheckIn action is queued.
					ActionQue.Enqueue(UserAction.CheckIn, resourceInfo);

					// The string returned by the check-in is logged as VersionNumber.
					var jsonObject = JsonConvert.SerializeObject(new { VersionNumber = commentResult });
					ActivityListener.WriteActivity(currentUser, resourceInfo.Id, entryPath, UserAction.CheckInFile,
						DateTime.UtcNow, jsonObject);
				},
				exception => { throw exception; });

			return commentResult;
		}

		private readonly ICheckInOperation instance;
	}
}
