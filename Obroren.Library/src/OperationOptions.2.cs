/*
 * Collects operation conditions and post-operation handlers in two lists that start empty and can
 * be added to after construction.
 */
using Obroren.Base;

namespace Obroren.Library.DataLayer.Operations;

public sealed class OperationOptions
{
    public IList<IOperationCondition> OperationConditions { get; }
    public IList<IPostOperationHandler> PostOperationHandlers { get; }

    public OperationOptions()
    {
        OperationConditions = new List<IOperationCondition>();
        PostOperationHandlers = new List<IPostOperationHandler>();
    }
}
