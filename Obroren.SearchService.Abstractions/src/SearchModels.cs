/*
 * Init-only models that together describe one search query: selected properties, a scoped source
 * with depth, filter conditions, sort order and result limit, gathered into SearchParameters for
 * the searcher interfaces.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obroren.SearchService.Abstractions;

[SuppressMessage("Naming", "CA1716:Identifiers should not match keywords", Justification = "<Reserved Definition>")]
[SuppressMessage("Naming", "CA1711:Identifiers should not have incorrect suffix", Justification = "<Reserved Definition>")]
[SuppressMessage("Minor Code Smell", "S2094:Classes should not be empty", Justification = "<Reserved for future use>")]
[SuppressMessage("Major Code Smell", "S101:Types should be named in PascalCase", Justification = "<Query>")]
public class SelectElement
{
    public string PropertyNameSpace { get; init; } = string.Empty;
    public string PropertyName { get; init; } = string.Empty;
}

public class FromElement
{
    public bool IncludeVersions { get; init; }

    public string ScopeHref { get; init; } = string.Empty;

    public string Depth { get; init; } = string.Empty;
}

public class WhereElement
{
    /// <summary>
    /// Held as free text rather than an enum, unlike ComparisonOperator below.
    /// </summary>
    public string LogicalOperator { get; init; } = string.Empty;

    public string PropertyName { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to Unspecified, the first enum member, so an element built without an operator is
    /// distinguishable from an explicit Equal.
    /// </summary>
    public ComparisonOperator ComparisonOperator { get; init; } = ComparisonOperator.Unspecified;

    public string Literal { get; init; } = string.Empty;
}

public class OrderByElement
{
    public string PropertyName { get; init; } = string.Empty;

    public string OrderVector { get; init; } = string.Empty;
}

[SuppressMessage("Major Code Smell", "S101:Types should be named in PascalCase", Justification = "<Pending>")]
public class LimitElement
{
    /// <summary>
    /// A public field rather than an init property, so it stays writable after construction and
    /// defaults to zero.
    /// </summary>
    public int nresults;
}

public enum ComparisonOperator
{
    Unspecified,
    Equal,
    LessThan,
    GreaterThan,
    LessOrEqualTo,
    GreaterOrEqualTo,
    Like,
    Contains,
    IsDefined
}

public class SearchParameters
{
    /// <summary>
    /// Each collection starts empty, but the nullable types let an initializer set null, so readers
    /// should not assume non-null except for OrderByElements.
    /// </summary>
    public List<SelectElement>? SelectElements { get; init; } = new();

    public List<WhereElement>? WhereElements { get; init; } = new();

    public FromElement? FromElement { get; init; } = new();

    public List<OrderByElement> OrderByElements { get; init; } = new();

    public List<LimitElement>? LimitByElements { get; init; } = new();
}
