/*
 * Decorates a check-in operation. The inner check-in runs first. The resource is then looked up
 * again, two change notices go on the shared action queue, and a CheckInFile activity is logged
 * with the inner result as JSON detail.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class CheckInWrapper : OperationWrapper, ICheckInOperation
{
    private readonly ICheckInOperation instance;

    public CheckInWrapper(ILogger logger, IActivityListener activityListener,
        ICheckInOperation instance, ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger,
        activityListener, actionQue, getResourceOperation)
    {
        this.instance = instance;
    }

    public async Task<string> RunAsync(IUserInfo currentUser, EntryPath entryPath, CancellationToken cancellationToken)
    { 
        var result = await instance.RunAsync(currentUser, entryPath, cancellationToken);
        (await GetResourceOperation.RunAsync(entryPath)).Match(resourceInfo =>
        {
            ActionQue.Enqueue(UserAction.ResourceModified, resourceInfo);
            ActionQue.Enqueue(UserAction.NewContentVersion, resourceInfo);
            var activityDetail = JsonConvert.SerializeObject(new { result });
            ActivityListener.WriteActivity(currentUser, resourceInfo.Id, entryPath, UserAction.CheckInFile, DateTime.UtcNow,
                activityDetail);
        }, ex => { throw ex; });
        return result;
    }
}
