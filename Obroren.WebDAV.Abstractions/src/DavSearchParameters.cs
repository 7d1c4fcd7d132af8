/*
 * Plain data holders for a parsed SEARCH query: selected properties, one scope, where conditions,
 * ordering and limits. Every string defaults to empty and every list starts empty rather than
 * null.
 */
using System.Collections.Generic;

namespace Obroren.WebDAV.Abstractions;

public class DavSelectElement
{
    public string PropertyNameSpace { get; init; } = string.Empty;
    public string PropertyName { get; init; } = string.Empty;
}

public class DavFromElement
{
    public bool IncludeVersions { get; init; }
    public string ScopeHref { get; init; } = string.Empty;
    /// <summary>
    /// Depth is kept as raw text here, not as a DepthType.
    /// </summary>
    public string Depth { get; init; } = string.Empty;
}

public class DavWhereElement
{
    public string ComparisonOperator { get; init; } = string.Empty;
    public string LogicalOperator { get; init; } = string.Empty;
    /// <summary>
    /// PropertyName and Literal can be changed after construction, while the two operators are
    /// init-only.
    /// </summary>
    public string PropertyName { get; set; } = string.Empty;
    public string Literal { get; set; } = string.Empty;
}

public class DavOrderByElement
{
    public string PropertyName { get; set; } = string.Empty;
    public string OrderVector { get; set; } = string.Empty;
}

public class DavLimitElement
{
    /// <summary>
    /// A public field rather than a property, defaulting to 0.
    /// </summary>
    public int nresults;
}

public class DavSearchParameters
{ 
    public List<DavSelectElement> SelectElements { get; init; } = new();
    public DavFromElement FromElement { get; init; } = new();
    public List<DavWhereElement> WhereElements { get; init; } = new();
    public List<DavOrderByElement> OrderByElements { get; init; } = new();
    public List<DavLimitElement> LimitElements { get; init; } = new();
}
