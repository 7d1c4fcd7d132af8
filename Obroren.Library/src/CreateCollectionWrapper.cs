/*
 * Wraps collection creation so that, once the inner operation returns the new collection, a Create
 * activity is written and the result is enqueued. If the inner call throws, neither step happens.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class CreateCollectionWrapper : OperationWrapper, ICreateCollectionOperation
	{
		ICreateCollectionOperation _instance;
		public CreateCollectionWrapper(ILogger logger, IActivityListener activityListener, ICreateCollectionOperation instance,
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		async Task<IResourceInfo> ICreateCollectionOperation.RunAsync(IUserInfo currentUser, ContainerPath parentPath, string newCollectionName)
		{
			var resultInfo = await _instance.RunAsync(currentUser, parentPath, newCollectionName); // asynchronous operation execution
			// Unlike the copy wrapper, the activity is keyed on the created collection's own id
			// and path, and its detail is an empty string.
			ActivityListener.WriteActivity(currentUser, resultInfo.Id, resultInfo.Path, UserAction.Create, DateTime.UtcNow, string.Empty);
			ActionQue.Enqueue(UserAction.Create, resultInfo);
			return resultInfo;
		}
	}
}
