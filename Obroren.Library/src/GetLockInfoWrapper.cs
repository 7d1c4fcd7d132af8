/*
 * Forwards lock-information reads to the wrapped operation without recording an activity or
 * enqueuing anything.
 */
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Types;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class GetLockInfoWrapper : OperationWrapper, IGetLockInfoOperation
	{
		IGetLockInfoOperation _instance;
		public GetLockInfoWrapper(ILogger logger, IActivityListener activityListener, IGetLockInfoOperation instance, 
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		/// <summary>
		/// Each overload passes its path to the inner overload for the same path kind. The compiler
		/// chooses the overload from the static type of the argument.
		/// </summary>
		async Task<ILockInfo> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, ContainerPath containerPath)
		{
			return await _instance.RunAsync(currentUser, containerPath); // asynchronous operation execution	
		}

		async Task<ILockInfo> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath)
		{
			return await _instance.RunAsync(currentUser, entryPath); // asynchronous operation execution	
		}

		async Task<ILockInfo> IGetLockInfoOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
		{
			return await _instance.RunAsync(currentUser, resourcePath); // asynchronous operation execution	
		}
	}
}
