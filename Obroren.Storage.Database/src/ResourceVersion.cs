/*
 * One stored version of a resource, keyed by FullPath and VersionLabel, with the checksum of that
 * version's content file and the label of the version that follows it.
 */
namespace Obroren.Storage.Database;

public class ResourceVersion
{
    public string FullPath { get; set; } = string.Empty;
    public string VersionLabel { get; set; } = string.Empty;
    public string SuccessorVersionLabel { get; set; } = string.Empty;
    public long ContentLength { get; set; }
    public DateTime CreationDate { get; set; }
    public string Owner { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public string CheckSum { get; set; } = string.Empty;
}
