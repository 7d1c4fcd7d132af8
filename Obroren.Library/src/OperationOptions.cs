/*
 * Holds two mutable lists, one of operation conditions and one of post-operation handlers, each
 * created empty. The properties cannot be reassigned, but their contents can change.
 */
using Obroren.Base;
using System.Collections.Generic;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class OperationOptions
    {
        public OperationOptions()
        {
            OperationConditions = new List<IOperationCondition>();
            PostOperationHandlers = new List<IPostOperationHandler>();
        }

        public IList<IOperationCondition> OperationConditions { get; }

        public IList<IPostOperationHandler> PostOperationHandlers { get; }
    }
}
