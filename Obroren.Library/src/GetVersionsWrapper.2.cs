/*
 * Forwards version-list requests for an entry to a wrapped IGetVersionsOperation, returning its
 * sorted list unchanged and recording nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class GetVersionsWrapper : OperationWrapper, IGetVersionsOperation
{
    private readonly IGetVersionsOperation _instance;

    public GetVersionsWrapper(ILogger logger, IActivityListener activityListener, IGetVersionsOperation instance,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation) : base(logger, activityListener, actionQue,
        getResourceOperation)
    {
        _instance = instance;
    }

    /// <summary>
    /// The result is nullable; a null from the wrapped call is returned as is, and a list comes
    /// back keyed and ordered by VersionNumber.
    /// </summary>
    async Task<SortedList<VersionNumber, IVersionInfo>?> IGetVersionsOperation.RunAsync(IUserInfo currentUser,
        EntryPath entryPath)
    {
        return await _instance.RunAsync(currentUser, entryPath);
    }
}
