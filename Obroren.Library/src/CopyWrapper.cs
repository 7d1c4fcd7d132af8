/*
 * Wraps a copy operation so that each successful copy, whether of a single entry or of a whole
 * container, is recorded with the activity listener and added to the action queue. Both RunAsync
 * overloads pass every argument unchanged to the wrapped instance, then write a CopyOrMove
 * activity against the source path, then enqueue the result and return it. If the inner copy
 * throws, nothing is recorded or queued.
 */
using System;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class CopyWrapper : OperationWrapper, ICopyOperation
	{
		/// <summary>
		/// Performs the real copy; all bookkeeping here runs only after it returns.
		/// </summary>
		ICopyOperation instance;
		public CopyWrapper(ILogger logger, IActivityListener activityListener, ICopyOperation instance, 
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			this.instance = instance;
		}

		async Task<IResourceInfo> ICopyOperation.RunAsync(
				IUserInfo currentUser,
				EntryPath sourcePath,
				ContainerPath targetPath,
				string targetResourceName,
				CopyOptions copyOptions,
				string tempLocation)
		{
			var resultInfo = await instance.RunAsync(currentUser, sourcePath, targetPath, targetResourceName, copyOptions, tempLocation); // asynchronous operation execution
			// The detail JSON holds only the new resource's path under the key target, while the
			// source path goes into the activity's path argument, so one entry links both ends of
			// the copy.
			var jsonObject = JsonConvert.SerializeObject(new { target = resultInfo.Path });

			ActivityListener.WriteActivity(currentUser, resultInfo.Id, sourcePath, UserAction.CopyOrMove, DateTime.UtcNow, jsonObject);
			ActionQue.Enqueue(UserAction.CopyOrMove, resultInfo);
			return resultInfo;
		}

		async Task<IResourceInfo> ICopyOperation.RunAsync(
			IUserInfo currentUser,
			ContainerPath sourcePath,
			ContainerPath targetPath,
			string targetResourceName,
			CopyOptions copyOptions,
			string tempLocation)
		{
			// Same sequence as the entry overload; only the static type of sourcePath differs,
			// which selects the container overload of the inner operation at compile time.
			var resultInfo = await instance.RunAsync(currentUser, sourcePath, targetPath, targetResourceName, copyOptions, tempLocation); // asynchronous operation execution
			var jsonObject = JsonConvert.SerializeObject(new { target = resultInfo.Path });

			ActivityListener.WriteActivity(currentUser, resultInfo.Id, sourcePath, UserAction.CopyOrMove, DateTime.UtcNow, jsonObject);
			ActionQue.Enqueue(UserAction.CopyOrMove, resultInfo);
			return resultInfo;
		}
	}
}
