/*
 * One recorded action on a resource, linked to it by FullPath, with a database-generated integer
 * Id as its key.
 */
namespace Obroren.Storage.Database;

public class ResourceLog
{
    public int Id { get; set; }
    public string FullPath { get; set; } = string.Empty;
    public DateTime ActionDate { get; set; }
    public string ActionBy { get; set; } = string.Empty;
    public string ActionType { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
