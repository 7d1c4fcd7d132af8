namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Options for CopyDirectoryAsync and CopyFileAsync: four inclusion flags plus an Owner that may be
/// null.
/// </summary>
public interface IResourceCopyOptions
{
    bool IncludeAces { get; set; }
    bool IncludeMetas { get; set; }
    bool IncludeSubItems { get; set; }
    bool IncludeVersions { get; set; }
    string? Owner { get; set; }
}
