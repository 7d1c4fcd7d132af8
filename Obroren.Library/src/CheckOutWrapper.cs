/*
 * Decorates a check-out: the inner operation runs and the resource info is read through
 * InternalRunAsync. A CheckOut activity with empty detail is then recorded under the resource's
 * Id. A failed lookup rethrows after the check-out has completed; otherwise the inner result is
 * returned unchanged.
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

namespace Obroren.Library.DataLayer.Operations
{
	/// <summary>
	/// Runs the wrapped check-out and records an activity. Nothing is queued.
	/// </summary>
	public sealed class CheckOutWrapper : OperationWrapper, ICheckOutOperation
	{
		ICheckOutOperation instance;
		public CheckOutWrapper(ILogger logger, IActivityListener activityListener, ICheckOutOperation instance, 
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			this.instance = instance;
		}

		/// <summary>
		/// Implemented explicitly, so it can be called only through ICheckOutOperation.
		/// </summary>
		async Task<string> ICheckOutOperation.RunAsync(
			IUserInfo currentUser,
			EntryPath entryPath,
			CancellationToken cancellationToken)
		{
			// If this throws, the lookup and the activity are skipped.
			var result = await instance.RunAsync(currentUser, entryPath, cancellationToken); // asynchronous operation execution
			(await GetResourceOperation.InternalRunAsync(entryPath)).Match(
				resourceInfo =>
				{
					ActivityListener.WriteActivity(currentUser, resourceInfo.Id, entryPath, UserAction.CheckOut, DateTime.UtcNow, string.Empty);
				},
				exception => { throw exception; });
			return result;
		}
	}
}
