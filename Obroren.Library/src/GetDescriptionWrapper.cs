/*
 * Forwards description reads to the wrapped operation and adds nothing. Unlike the write wrappers,
 * it writes no activity and enqueues nothing. The logger, listener, queue and lookup are only
 * handed to the base class.
 */
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class GetDescriptionWrapper : OperationWrapper, IGetDescriptionOperation
	{
		IGetDescriptionOperation _instance;
		public GetDescriptionWrapper(ILogger logger, IActivityListener activityListener, IGetDescriptionOperation instance, ActionQueue actionQue,
			IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		async Task<string> IGetDescriptionOperation.RunAsync(IUserInfo currentUser, ResourcePath resourePath)
		{
			return await _instance.RunAsync(currentUser, resourePath); // asynchronous operation execution
		}
	}
}
