/*
 * Forwards title requests to a wrapped IGetTitleOperation without recording activity or queuing
 * actions; the logger, listener, queue and resource lookup are only handed to the base.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetTitleWrapper : OperationWrapper, IGetTitleOperation
{
    private readonly IGetTitleOperation _instance;

    public GetTitleWrapper(ILogger logger,
                     IActivityListener activityListener,
                     IGetTitleOperation instance,
                     ActionQueue actionQue,
                     IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)

    {
        _instance = instance;

    }

    /// <summary>
    /// Awaits the wrapped call and returns its title unchanged; the user may be null and is passed
    /// through as is.
    /// </summary>
    async Task<string> IGetTitleOperation.RunAsync(IUserInfo? currentUser, ResourcePath resourcePath)
    {
        return await _instance.RunAsync(currentUser, resourcePath);
    }
}
