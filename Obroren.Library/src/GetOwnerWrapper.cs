/*
 * Forwards owner lookups to the wrapped operation and returns its user id unchanged, with no
 * activity written and nothing enqueued.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class GetOwnerWrapper : OperationWrapper, IGetOwnerOperation
	{
		IGetOwnerOperation _instance;
		public GetOwnerWrapper(ILogger logger, IActivityListener activityListener, IGetOwnerOperation instance,
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		async Task<UserId> IGetOwnerOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
		{
			return await _instance.RunAsync(currentUser, resourcePath); // asynchronous operation execution
		}
	}
}
