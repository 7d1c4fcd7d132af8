/*
 * Stores a new version of an entry through a wrapped IPutVersionOperation, from bytes or a
 * temporary file path, then runs shared post actions. The post actions look up the entry, record a
 * CreateNewVersion activity with the version number, and queue a CreateNewVersion action. They run
 * only after the wrapped call returns, and the new version number is returned unchanged.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.Functional;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class PutVersionWrapper : OperationWrapper, IPutVersionOperation
{
    private readonly IPutVersionOperation _instance;

    public PutVersionWrapper(ILogger logger,
                         IActivityListener activityListener,
                         IPutVersionOperation instance,
                         ActionQueue actionQue,
                         IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    async Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo? currentUser, EntryPath entryPath, string versionComment, byte[] fileContent)
    {
        VersionNumber instanceResult = await _instance.RunAsync(currentUser, entryPath, versionComment, fileContent);
        await RunPostActionsAsync(currentUser, entryPath, instanceResult);
        return instanceResult;
    }

    async Task<VersionNumber> IPutVersionOperation.RunAsync(IUserInfo? currentUser, EntryPath entryPath, string versionComment, string tempFilefullPath)
    {
        VersionNumber instanceResult = await _instance.RunAsync(currentUser, entryPath, versionComment, tempFilefullPath);
        await RunPostActionsAsync(currentUser, entryPath, instanceResult);
        return instanceResult;
    }

    /// <summary>
    /// Called once per put by both overloads, so the activity and the queue entry stay identical
    /// whichever overload is used.
    /// </summary>
    private async Task RunPostActionsAsync(IUserInfo? currentUser, EntryPath entryPath, VersionNumber newVersion)
    {
        // An empty version number means nothing is recorded or queued; the caller still gets that
        // empty value back.
        if (newVersion.IsEmpty()) return;
        IResourceInfo resourceInfo = (await GetResourceOperation.InternalRunAsync(entryPath)).ValueOrThrow();
        // The version is stored as a string through ToString, not as a serialized VersionNumber.
        string activityValue = JsonConvert.SerializeObject(new
        {
            version = newVersion.ToString()
        });
        ActivityListener.WriteActivity(currentUser, resourceInfo.Id, resourceInfo.Path, UserAction.CreateNewVersion, DateTime.UtcNow, activityValue);
        ActionQue.Enqueue(UserAction.CreateNewVersion, resourceInfo);
    }
}
