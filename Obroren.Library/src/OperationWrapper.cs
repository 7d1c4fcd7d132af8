/*
 * Abstract base holding the dependencies every wrapper shares: the resource-info lookup, the
 * activity listener, a logger and the action queue.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public abstract class OperationWrapper
{
    protected IGetResourceInfoOperation GetResourceOperation { get; }
    protected IActivityListener ActivityListener { get; }
    protected ILogger Logger { get; }
    protected ActionQueue ActionQue { get; }

    /// <summary>
    /// Stores each argument as given, with no null checks, so a null dependency only fails when a
    /// subclass dereferences it.
    /// </summary>
    public OperationWrapper(ILogger logger,
                            IActivityListener activityListener,
                            ActionQueue actionQue,
                            IGetResourceInfoOperation getResourceOperation)
    {
        Logger = logger;
        ActivityListener = activityListener;
        GetResourceOperation = getResourceOperation;
        ActionQue = actionQue;
    }
}
