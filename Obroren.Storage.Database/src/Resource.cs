/*
 * An entity for one file or collection, keyed by FullPath, that holds its metadata and the
 * checksum of its current content. Its navigation collections link child resources through
 * ParentPath, and logs, properties and versions through FullPath.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Obroren.Storage.Database;

public class Resource
{
    public string FullPath { get; set; } = string.Empty;
    public string ParentPath { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public bool IsCollection { get; set; }
    public string VersionLabel { get; set; } = string.Empty;
    public DateTime CreationDate { get; set; }
    public DateTime ModificationDate { get; set; }
    public long ContentLength { get; set; }
    public string Owner { get; set; } = string.Empty;
    public bool IsHidden { get; set; }
    public bool IsReadOnly { get; set; }
    /// <summary>
    /// This is the name of the content file written by ContentOperations, and it is empty when
    /// there is no content.
    /// </summary>
    public string CheckSum { get; set; } = string.Empty;

    [ForeignKey("ParentPath")]
    public ICollection<Resource>? SubResources { get; set; }


    [ForeignKey("FullPath")]
    public ICollection<ResourceLog>? Logs { get; set; }


    [ForeignKey("FullPath")]
    public ICollection<ResourceProperty>? Properties { get; set; }


    [ForeignKey("FullPath")]
    public ICollection<ResourceVersion>? Versions { get; set; }
}
