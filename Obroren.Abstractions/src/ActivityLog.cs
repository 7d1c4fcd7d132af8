using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Types;

namespace Obroren.Abstractions
{
    /// <summary>
    /// One logged action on a resource.
    /// </summary>
    public interface ILogEntry
    {
        Guid Id { get; }
        ResourcePath ResourcePath { get; }
        string ActionType { get; }
        DateTime ActionDate { get; }
        string ActionBy { get; }
        string ActionValue { get; }
    }

    /// <summary>
    /// Stores the activity log. An empty action filter returns every action.
    /// </summary>
    public interface IActivityLogService
    {
        void WriteLog(ILogEntry logEntry);
        void WriteLog(Guid id, ResourcePath resourcePath, string actionType, DateTime actionDate, string actionBy, string actionValue);
        Task<IEnumerable<ILogEntry>> ReadLogsAsync(ResourcePath resourcePath, string actionTypeFilter);
        Task<IEnumerable<ILogEntry>> ReadLogsAsync(Guid id, string actionTypeFilter);
    }
}
