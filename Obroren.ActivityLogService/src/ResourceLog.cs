/*
 * Defines the row stored in the SQLite table. Its strings default to empty, and the database
 * assigns AuditEntryId on insert.
 */
namespace Obroren.ActivityLogService;

internal class ResourceLog
{
	public int AuditEntryId { get; set; }
	public Guid GuId { get; set; }
	public string ResourcePath { get; set; } = string.Empty;
	public DateTime ActionDate { get; set; }
	public string ActionBy { get; set; } = string.Empty;
	public string ActionType { get; set; } = string.Empty;
	public string Value { get; set; } = string.Empty;
}
