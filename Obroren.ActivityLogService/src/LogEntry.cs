/*
 * Holds one activity log entry, which cannot be changed after construction. WriteLog queues it and
 * ReadLogsAsync returns it. Unlike ResourceLog, it holds a ResourcePath object rather than the
 * path string.
 */
using System;
using Obroren.Abstractions;
using Obroren.Types;

namespace Obroren.ActivityLogService;

internal class LogEntry : ILogEntry
{
	public Guid Id { get; init; }
	public ResourcePath ResourcePath { get; init; }
	public string ActionType { get; init; }
	public DateTime ActionDate { get; init; }
	public string ActionBy { get; init; }
	public string ActionValue { get; init; }
	public LogEntry(Guid id, ResourcePath resourcePath, string actionType, DateTime actionDate, string actionBy, string actionValue)
	{
		Id = id;
		ResourcePath = resourcePath;
		ActionType = actionType;
		ActionDate = actionDate;
		ActionBy = actionBy;
		ActionValue = actionValue;
	}
}
