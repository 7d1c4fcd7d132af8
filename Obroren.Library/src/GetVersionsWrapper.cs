/*
 * Forwards version-list requests for an entry to a wrapped IGetVersionsOperation, adding no
 * activity record or queued action; the other constructor arguments only reach the base.
 */
using Obroren.Abstractions;
using Obroren.Types;
using Obroren.Base;
using Obroren.WsSearchService.HelperLibrary.Protected;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetVersionsWrapper : OperationWrapper, IGetVersionsOperation
{
    private readonly IGetVersionsOperation _instance;

    public GetVersionsWrapper(ILogger logger,
                           IActivityListener activityListener,
                           IGetVersionsOperation instance,
                           ActionQueue actionQue,
                           IGetResourceInfoOperation getResourceOperation) : base(logger, activityListener, actionQue, getResourceOperation)

    {
        _instance = instance;
    }

    /// <summary>
    /// Returns the wrapped operation's sorted list unchanged, so its ordering by VersionNumber is
    /// whatever the wrapped instance produced.
    /// </summary>
    async Task<SortedList<VersionNumber, IVersionInfo>> IGetVersionsOperation.RunAsync(IUserInfo? currentUser, EntryPath entryPath)
    {
        return await _instance.RunAsync(currentUser, entryPath);
    }
}
