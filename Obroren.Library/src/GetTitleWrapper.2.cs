/*
 * Passes title requests for a user and resource path through to a wrapped IGetTitleOperation and
 * returns its string unchanged, without logging an activity or queuing an action.
 */
using System.Threading.Tasks;
using Obroren.Types;
using Obroren.Base;
using Obroren.Functional;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;
using Newtonsoft.Json;
using Obroren.Common;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetTitleWrapper : OperationWrapper, IGetTitleOperation
{
    private readonly IGetTitleOperation _instance;

    public GetTitleWrapper(ILogger logger, IActivityListener activityListener, IGetTitleOperation instance, ActionQueue actionQue, 
        IGetResourceOperation getResourceOperation) 
        : base(logger, activityListener, actionQue, getResourceOperation)
    {
        _instance = instance;
    }

    /// <summary>
    /// The awaited string is returned as is, so an exception from the wrapped call surfaces through
    /// this task.
    /// </summary>
    async Task<string> IGetTitleOperation.RunAsync(IUserInfo currentUser, ResourcePath resourcePath)
    {
        return await _instance.RunAsync(currentUser, resourcePath);
    }
}
