/*
 * Holds the services that the operation wrappers share: a logger, the activity listener, the
 * action queue and a resource lookup. The constructor sets each one once, and subclasses read them
 * through protected read-only properties.
 */
using Obroren.Base;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public abstract class OperationWrapper
{
    protected IGetResourceOperation GetResourceOperation { get; }
    protected IActivityListener ActivityListener { get; }
    protected ILogger Logger { get; }
    protected ActionQueue ActionQue { get; }
    
    public OperationWrapper(ILogger logger, IActivityListener activityListener,
        ActionQueue actionQue, IGetResourceOperation getResourceOperation)
    {
        Logger = logger;
        ActivityListener = activityListener;
        GetResourceOperation = getResourceOperation;
        ActionQue = actionQue;
    }
}
