/*
 * Records an Access activity for each content read, in two forms: one returns the bytes and one
 * writes them into a caller's stream. Each form first resolves the entry's resource info through
 * the shared lookup so that the activity can carry the resource id. A failed lookup rethrows its
 * error before any content is read. After the inner read completes, the requested version label is
 * normalised and stored as JSON detail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations
{
	public sealed class GetContentWrapper : OperationWrapper, IGetContentOperation
	{
		IGetContentOperation _instance;
		public GetContentWrapper(ILogger logger, IActivityListener activityListener, IGetContentOperation instance,
			ActionQueue actionQue, IGetResourceInfoOperation getResourceOperation)
			: base(logger, activityListener, actionQue, getResourceOperation)
		{
			_instance = instance;
		}

		async Task<byte[]> IGetContentOperation.GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string> getParams)
		{
			var result = await GetResourceOperation.InternalRunAsync(entryPath);
			if (!result.IsSuccess)
			{
				// Throwing here means the wrapped read is never attempted for an entry that cannot
				// be resolved.
				throw result.Error;
			}
			IResourceInfo resourceInfo = result.ValueOrThrow();

			byte[] ret = await _instance.GetContentAsync(currentUser, entryPath, getParams); // asynchronous operation execution

			// Null getParams is replaced only for parsing the label. The wrapped read above
			// received the argument as given, null included.
			var p = new GetParams(getParams ?? new Dictionary<string, string>());

			// An absent or empty label becomes "-", so an unversioned read logs
			// {"versionNumber":"-"}. A non-empty label is parsed and written back out through
			// VersionNumber's ToString.
			VersionNumber? versionLabelNumber = string.IsNullOrEmpty(p.VersionLabel) ? null : VersionNumber.Parse(p.VersionLabel);
			string param = versionLabelNumber?.ToString();
			if (param == null)
			{
				param = "-";
			}
			var jsonObject = JsonConvert.SerializeObject(new { versionNumber = param });

			ActivityListener.WriteActivity(currentUser, resourceInfo.Id, entryPath, UserAction.Access, DateTime.UtcNow, jsonObject);
			return ret;
		}

		async Task IGetContentOperation.GetContentAsync(
			IUserInfo currentUser,
			EntryPath entryPath,
			Dictionary<string, string> getParams,
			Stream streamToWrite)
		{
			var result = await GetResourceOperation.InternalRunAsync(entryPath);
			if (!result.IsSuccess)
			{
				throw result.Error;
			}
			IResourceInfo resourceInfo = result.ValueOrThrow();

			await _instance.GetContentAsync(currentUser, entryPath, getParams, streamToWrite); // asynchronous operation execution

			// By this point the content is already in streamToWrite, so if parsing the label or
			// logging throws, the stream stays written and no activity is recorded.
			var p = new GetParams(getParams ?? new Dictionary<string, string>());
			VersionNumber? versionLabelNumber = string.IsNullOrEmpty(p.VersionLabel) ? null : VersionNumber.Parse(p.VersionLabel);
			string param = versionLabelNumber?.ToString();
			if (param == null)
			{
				param = "-";
			}
			var jsonObject = JsonConvert.SerializeObject(new { versionNumber = param });
			ActivityListener.WriteActivity(currentUser, resourceInfo.Id, entryPath, UserAction.Access, DateTime.UtcNow, jsonObject);
		}
	}
}
