/*
 * Wraps storing a new version of an existing entry, from bytes or from a temporary file. Both
 * overloads run the wrapped call and then hand the returned version number to one shared
 * post-action step. That step looks up the entry, writes a NewVersion activity, and queues
 * ResourceModified and then NewContentVersion. An empty version number skips the step but is still
 * returned to the caller.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Obroren.Base;
using Newtonsoft.Json;
using Obroren.Types;
using Obroren.Common;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class PutVersionWrapper : OperationWrapper, IPutVersionOperation
    {
        private readonly IPutVersionOperation _instance;

        public PutVersionWrapper(ILogger logger, IActivityListener activityListener, IPutVersionOperation instance, 
            ActionQueue actionQue, IGetResourceOperation getResourceOperation)
            : base(logger, activityListener, actionQue, getResourceOperation)
        {
            _instance = instance;
        }

        async Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath, string versionComment,
            byte[] fileContent)
        {
            VersionNumber versionNumber = await _instance.RunAsync(currentUser, entryPath, versionComment, fileContent);

            // act..
            await RunPostActionsAsync(currentUser, entryPath, versionNumber);

            // return result
            return versionNumber;
        }

        async Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo currentUser, EntryPath entryPath,
            string versionComment, string tempFilefullPath)
        {
            VersionNumber versionNumber = await _instance.RunAsync(currentUser, entryPath, versionComment, tempFilefullPath);

            // act..
            await RunPostActionsAsync(currentUser, entryPath, versionNumber);

            // return result
            return versionNumber;
        }

        private async Task RunPostActionsAsync(IUserInfo currentUser, EntryPath entryPath, VersionNumber versionNumber)
        {
            // When the wrapped call yields an empty version number, nothing is logged or queued
            // and the method returns at once.
            if (versionNumber.IsEmpty())
            {
                return;
            }

            // The lookup runs after the version is stored, so its Id and path reflect the entry as
            // it is at that point.
            IResourceInfo resourceInfo = (await GetResourceOperation.RunAsync(entryPath)).ValueOrThrow();
            // Only the version number's string form is recorded, under the key versionName; the
            // version comment is not.
            var act = new { versionName = versionNumber.ToString() };
            string activityInfo = JsonConvert.SerializeObject(act);
            ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.NewVersion, DateTime.UtcNow, activityInfo);

            // Action
            ActionQue.Enqueue(UserAction.ResourceModified, resourceInfo);
            ActionQue.Enqueue(UserAction.NewContentVersion, resourceInfo);
        }
    }
}
