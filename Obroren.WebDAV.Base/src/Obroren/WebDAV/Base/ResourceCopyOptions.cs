using Obroren.WebDAV.Abstractions;


namespace Obroren.WebDAV.Base;

/// <summary>
/// By default everything is copied: sub-items, metas, versions and ACEs are all on. Owner stays
/// empty unless set.
/// </summary>
public class ResourceCopyOptions : IResourceCopyOptions
{
    /**
     * include sub-objects of copied object
     */
    public bool IncludeSubItems { get; set; } = true;
    /**
     * include metas of folders and documents copied objects
     */
    public bool IncludeMetas { get; set; } = true;
    /**
     * include versions of documents copied objects
     */
    public bool IncludeVersions { get; set; } = true;
    /**
     * include aces in target resource
     */
    public bool IncludeAces { get; set; } = true;
    /**
     * owner of created resources
     */
    public string Owner { get; set; } = string.Empty;
}
