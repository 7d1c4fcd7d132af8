/*
 * Decorates content retrieval so that each successful download is recorded as a user activity.
 * Both overloads run the same sequence. They look up the resource through the inherited
 * GetResourceOperation to get its id, then delegate to the wrapped instance, which either returns
 * bytes or writes into the caller's stream. Last, they write a Download activity whose details are
 * a JSON object holding the requested version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class GetContentWrapper : OperationWrapper, IGetContentOperation
    {
        private readonly IGetContentOperation _instance;

        public GetContentWrapper(ILogger logger, IActivityListener activityListener, IGetContentOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation)
            : base(logger, activityListener, actionQue, getResourceOperation) =>
            _instance = instance;

        async Task<byte[]> IGetContentOperation.GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string>? getParams)
        {
            var resourceResult = await (GetResourceOperation.RunAsync(entryPath));

            // A failed lookup rethrows its error before the inner instance is called, so no
            // content is read and no activity is written.
            if (!resourceResult.IsSuccess)
            {
                throw resourceResult.Error;
            }

            var resourceInfo = resourceResult.ValueOrThrow();
            var result = await _instance.GetContentAsync(currentUser, entryPath, getParams);
            // A null getParams becomes an empty dictionary, so GetParams is never given null.
            var parsedGetParams = new GetParams(getParams ?? new Dictionary<string, string>());
            // An empty or missing VersionLabel yields null, and the details become
            // {"Version":"-"}. A non-empty label is parsed and written through VersionNumber's
            // ToString.
            var versionNumber = !string.IsNullOrEmpty(parsedGetParams.VersionLabel) ?
                VersionNumber.Parse(parsedGetParams.VersionLabel) : (VersionNumber?) null;
            
            ActivityListener.WriteActivity(
                currentUser,
                resourceInfo.Id,
                entryPath,
                UserAction.Download,
                DateTime.UtcNow,
                JsonConvert.SerializeObject(new
                {
                    Version = versionNumber?.ToString() ?? "-"
                }));

            return result;
        }

        /// <summary>
        /// This is the stream overload: content goes into streamToWrite, and the activity is
        /// written only after the inner call completes.
        /// </summary>
        async Task IGetContentOperation.GetContentAsync(IUserInfo currentUser, EntryPath entryPath, Dictionary<string, string>? getParams, Stream streamToWrite)
        {
            var resourceResult = await (GetResourceOperation.RunAsync(entryPath));

            if (!resourceResult.IsSuccess)
            {
                throw resourceResult.Error;
            }

            var resourceInfo = resourceResult.ValueOrThrow();
            await _instance.GetContentAsync(currentUser, entryPath, getParams, streamToWrite);
            var parsedGetParams = new GetParams(getParams ?? new Dictionary<string, string>());
            var versionNumber = !string.IsNullOrEmpty(parsedGetParams.VersionLabel) ?
                VersionNumber.Parse(parsedGetParams.VersionLabel) : (VersionNumber?) null;
            
            ActivityListener.WriteActivity(
                currentUser,
                resourceInfo.Id,
                entryPath,
                UserAction.Download,
                DateTime.UtcNow,
                JsonConvert.SerializeObject(new
                {
                    Version = versionNumber?.ToString() ?? "-"
                }));
        }
    }
}
