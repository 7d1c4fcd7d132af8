/*
 * Queues activity log entries in memory and saves them in batches to the SQLite store defined by
 * ActivityLogContext. Both WriteLog overloads only enqueue, and nothing reaches the database until
 * FlushCache runs. FlushCache runs on each ExecuteAsync call and once more on Dispose. Reads skip
 * the queue and query the database directly, so entries still waiting in the queue are not
 * returned. Each database operation opens and disposes its own context, and the constructor
 * creates the schema before any write.
 */
using System.Collections.Concurrent;
using Obroren.Abstractions;
using Obroren.PlugIns;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace Obroren.ActivityLogService;

public class ActivityLogger : IActivityLogService, IBackgroundService, IPlugIn, IDisposable
{
	private readonly IStartupSettings _startupSettings;
	/// <summary>
	/// Shared by the writers and by FlushCache; the concurrent queue lets callers enqueue while a
	/// flush is draining it.
	/// </summary>
	private readonly ConcurrentQueue<ILogEntry> _logQue;
	private readonly ILogger _logger;
	/// <summary>
	/// Set for the duration of FlushCache, so a call that arrives while a flush is running returns
	/// at once instead of draining the queue alongside it.
	/// </summary>
	private bool _isBusy = false;

	public string Title => "Activity Log Service Plug-In";
	public string SettingsJsonSchema => string.Empty;

	public Dictionary<string, object> DefaultSettings { get; } = new Dictionary<string, object>();
	public Dictionary<string, object> Settings { get; set; } = new Dictionary<string, object>();

	public ActivityLogger(IStartupSettings startupSetttings, ILogger statusLogger)
	{
		_startupSettings = startupSetttings;
		_logger = statusLogger;
		_logQue = new ConcurrentQueue<ILogEntry>();
		// Creates the database and its tables if they are absent, so later writes and reads find
		// the schema already in place.
		EnsureCreated();
		_logger.LogInformation("Activity log service started.");
	}
	void IBackgroundService.SettingsChanged(Dictionary<string, object> keyValues)
	{
		// Replaces the whole dictionary reference rather than merging the new keys into the
		// existing settings.
		Settings = keyValues;
	}

	void IActivityLogService.WriteLog(ILogEntry logEntry)
	{
		_logQue.Enqueue(logEntry);
	}
	void IActivityLogService.WriteLog(Guid id, ResourcePath resourcePath, string actionType, DateTime actionDate, string actionBy, string actionValue)
	{
		_logQue.Enqueue(new LogEntry(id, resourcePath, actionType, actionDate, actionBy, actionValue));
	}
	Task IBackgroundService.ExecuteAsync(CancellationToken token)
	{
		return FlushCache();
	}

	public void Dispose()
	{
		// Blocks until the final flush completes, so entries still queued are saved before the
		// instance is released.
		FlushCache().GetAwaiter().GetResult();
	}
	public async Task FlushCache()
	{
		if (_isBusy)
		{
			return;
		}
		_isBusy = true;
		try
		{
			if (_logQue.Count > 0)
			{
				List<ResourceLog> logs = new();
				// Drains every entry present at each TryDequeue, including entries enqueued after
				// the Count check. Null entries are skipped.
				while (_logQue.TryDequeue(out var logEntry))
				{
					if (logEntry != null)
					{
						logs.Add(
						new ResourceLog
						{
							GuId = logEntry.Id,
							ResourcePath = logEntry.ResourcePath.Value,
							ActionBy = logEntry.ActionBy,
							ActionType = logEntry.ActionType,
							ActionDate = logEntry.ActionDate,
							Value = logEntry.ActionValue
						});
					}
				}
				// All drained entries are saved in a single SaveChangesAsync call, and countSaved
				// is the row count it reports.
				var countSaved = await WriteLogAsync(logs);
				_logger.LogInformation($"{countSaved} Activity log(s) written.");
			}
		}
		catch (Exception error)
		{
			// Errors are logged but not rethrown. Entries already dequeued for the failed batch
			// are not put back in the queue.
			_logger.LogCritical(error, "Error occurred while writing activity logs");
		}
		finally
		{
			_isBusy = false;
		}
	}
	async Task<IEnumerable<ILogEntry>> IActivityLogService.ReadLogsAsync(ResourcePath resourcePath, string actionTypeFilter)
	{
		// Rows match only when resourcePath.ToString() equals the ResourcePath.Value text that
		// FlushCache stored.
		var results = await GetLogsAsync(resourcePath.ToString(), actionTypeFilter);

		// Each row is mapped back to a LogEntry, rebuilding the ResourcePath from its stored
		// string; the projection runs lazily over the list already loaded.
		return results.Select(resourceLog => new LogEntry(resourceLog.GuId, ResourcePath.Create(resourceLog.ResourcePath), resourceLog.ActionType,
			resourceLog.ActionDate, resourceLog.ActionBy, resourceLog.Value));

	}
	async Task<IEnumerable<ILogEntry>> IActivityLogService.ReadLogsAsync(Guid id, string actionTypeFilter)
	{
		var results = await GetLogsAsync(id, actionTypeFilter);

		return results.Select(resourceLog => new LogEntry(resourceLog.GuId, ResourcePath.Create(resourceLog.ResourcePath), resourceLog.ActionType,
			resourceLog.ActionDate, resourceLog.ActionBy, resourceLog.Value));
	}

	private void EnsureCreated()
	{
		using var dbContext = new ActivityLogContext(_startupSettings.LogsLocation);
		dbContext.Database.EnsureCreated();
	}
	private async Task<int> WriteLogAsync(ResourceLog resourceLog)
	{
		using var dbContext = new ActivityLogContext(_startupSettings.LogsLocation);
		dbContext.ResourceLogs.Add(resourceLog);
		return await dbContext.SaveChangesAsync();
	}
	private async Task<int> WriteLogAsync(List<ResourceLog> resourceLogs)
	{
		if (resourceLogs.Count == 0)
			return 0;

		using var dbContext = new ActivityLogContext(_startupSettings.LogsLocation);
		dbContext.ResourceLogs.AddRange(resourceLogs);
		return await dbContext.SaveChangesAsync();
	}
	private async Task<IEnumerable<ResourceLog>> GetLogsAsync(string resourcePath, string actionTypeFilter)
	{
		using var dbContext = new ActivityLogContext(_startupSettings.LogsLocation);
		// An empty filter, "Undefined" or "*" returns every action type, while any other value
		// must equal ActionType exactly. A null filter throws at the Length check. Results are
		// ordered by ActionDate, oldest first.
		if (actionTypeFilter.Length == 0 || actionTypeFilter == "Undefined" || actionTypeFilter == "*")
		{
			return await dbContext.ResourceLogs.AsQueryable().Where(log => log.ResourcePath == resourcePath).OrderBy(log => log.ActionDate).ToListAsync();
		}
		else
		{
			return await dbContext.ResourceLogs.AsQueryable().Where(log => log.ResourcePath == resourcePath && log.ActionType == actionTypeFilter).OrderBy(log => log.ActionDate).ToListAsync();
		}
	}
	private async Task<IEnumerable<ResourceLog>> GetLogsAsync(Guid guid, string actionTypeFilter)
	{
		using var dbContext = new ActivityLogContext(_startupSettings.LogsLocation);
		// Uses the same filter and ordering rules as the path lookup, but keys on GuId.
		if (actionTypeFilter.Length == 0 || actionTypeFilter == "Undefined" || actionTypeFilter == "*")
		{
			return await dbContext.ResourceLogs.AsQueryable().Where(log => log.GuId == guid).OrderBy(log => log.ActionDate).ToListAsync();
		}
		else
		{
			return await dbContext.ResourceLogs.AsQueryable().Where(log => log.GuId == guid && log.ActionType == actionTypeFilter).OrderBy(log => log.ActionDate).ToListAsync();
		}
	}

	private async Task<IEnumerable<ResourceLog>> GetLogsAsync(string resourcePath)
	{
		using var dbContext = new ActivityLogContext(_startupSettings.LogsLocation);
		return await dbContext.ResourceLogs.AsQueryable().Where(log => log.ResourcePath == resourcePath).OrderBy(log => log.ActionDate).ToListAsync();
	}
}
