/*
 * Creates a new document through a wrapped IPutNewOperation, from either an in-memory byte array
 * or a temporary file path. It then records a CreateEntry activity and queues a CreateEntry action
 * for the created resource. Both overloads follow the same three steps in the same order and build
 * the same activity value.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class PutNewWrapper : OperationWrapper, IPutNewOperation
{
    private readonly IPutNewOperation _instance;

    public PutNewWrapper(ILogger logger,
                         IActivityListener activityListener,
                         IPutNewOperation instance,
                         ActionQueue actionQue,
                         IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo? currentUser, ContainerPath parentPath, byte[] fileContent, string documentName, bool overWrite, string desc, string versionComment)
    {
        // The created resource info returned here supplies the Id and Path, so no separate lookup
        // is needed.
        IResourceInfo instanceResult = await _instance.RunAsync(currentUser, parentPath, fileContent, documentName, overWrite, desc, versionComment);
        // The activity value is a JSON object holding the description and the version comment, the
        // latter under the name comment.
        string activityValue = JsonConvert.SerializeObject(new
        {
            desc,
            comment = versionComment
        });
        ActivityListener.WriteActivity(currentUser, instanceResult.Id, instanceResult.Path, UserAction.CreateEntry, DateTime.UtcNow, activityValue);
        ActionQue.Enqueue(UserAction.CreateEntry, instanceResult);
        return instanceResult;
    }

    /// <summary>
    /// Same as the byte-array overload, except that the content is passed as a temporary file path.
    /// </summary>
    async Task<IResourceInfo> IPutNewOperation.RunAsync(IUserInfo? currentUser, ContainerPath parentPath, string tempFilefullPath, string documentName, bool overWrite, string desc, string versionComment)
    {
        IResourceInfo instanceResult = await _instance.RunAsync(currentUser, parentPath, tempFilefullPath, documentName, overWrite, desc, versionComment);
        string activityValue = JsonConvert.SerializeObject(new
        {
            desc,
            comment = versionComment
        });
        ActivityListener.WriteActivity(currentUser, instanceResult.Id, instanceResult.Path, UserAction.CreateEntry, DateTime.UtcNow, activityValue);
        ActionQue.Enqueue(UserAction.CreateEntry, instanceResult);
        return instanceResult;
    }
}
