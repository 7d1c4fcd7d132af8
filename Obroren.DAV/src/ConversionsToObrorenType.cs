/*
 * Maps WebDAV-side types back to storage-layer types through ToObrorenType extension overloads.
 * Copy options gain an owner supplied by the caller, paths are rebuilt from their value strings,
 * and lock depth is translated by switch. Search parameters are converted part by part through
 * private per-element and per-list overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CopyOptions = Obroren.Abstractions.CopyOptions;
using LockDepth = Obroren.Abstractions.LockDepth;
using Obroren.SearchService.Abstractions;
using Obroren.Types;
using Obroren.WebDAV.Abstractions;

namespace Obroren.DAV;

internal static class ConversionsToObrorenType
{
    /// <summary>
    /// The owner does not come from the DAV options; the caller passes it in, so a copy can be
    /// given a new owner.
    /// </summary>
    public static CopyOptions ToObrorenType(this IResourceCopyOptions davCopyOptions, string newOwner) => new()
    {
        IncludeAces = davCopyOptions.IncludeAces,
        IncludeMetas = davCopyOptions.IncludeMetas,
        IncludeSubItems = davCopyOptions.IncludeSubItems,
        IncludeVersions = davCopyOptions.IncludeVersions,
        Owner = newOwner
    };

    public static EntryPath ToObrorenType(this IDavEntryPath davEntryPath)
    {
        return new EntryPath(davEntryPath.Value);
    }

    public static ContainerPath ToObrorenType(this IDavCollectionPath davCollectionPath)
    {
        return new ContainerPath(davCollectionPath.Value);
    }

    public static ResourcePath ToObrorenType(this IDavResourcePath davResourcePath)
    {
        // The result is returned as the ResourcePath base type, with the concrete type chosen by
        // the collection flag.
        return davResourcePath.IsCollectionPath ? new ContainerPath(davResourcePath.Value) : new EntryPath(davResourcePath.Value);
    }

    public static LockDepth ToObrorenType(this DepthType depth)
    {
        // The NoRoot variants fall back to the nearest plain depth, One or Infinity, instead of
        // throwing; only values outside the enum throw.
        return depth switch
        {
            DepthType.ResourceOnly => LockDepth.Zero,
            DepthType.ResourceChildren => LockDepth.One,
            DepthType.Infinity => LockDepth.Infinity,
            // Depth header values 1,noroot and 2, noroot are not supported
            DepthType.ResourceChildrenNoRoot => LockDepth.One,
            DepthType.InfinityNoRoot => LockDepth.Infinity,
            _ => throw new ArgumentException("cannot convert type LockDepth to DavType", nameof(depth))
        };
    }

    private static WhereElement ToObrorenType(this DavWhereElement davWhereElement)
    {
        // Only the comparison operator needs translation; the logical operator and literal are
        // copied as they are.
        return new WhereElement
        {
            PropertyName = davWhereElement.PropertyName,
            ComparisonOperator = ConvertComparisonOperatorToEnum(davWhereElement.ComparisonOperator),
            LogicalOperator = davWhereElement.LogicalOperator,
            Literal = davWhereElement.Literal
        };
    }

    private static ComparisonOperator ConvertComparisonOperatorToEnum(string value)
    {
        // Matching is exact and case-sensitive, so "EQ" or an unknown token gives Unspecified
        // instead of an error.
        return value switch
        {
            "eq" => ComparisonOperator.Equal,
            "lt" => ComparisonOperator.LessThan,
            "gt" => ComparisonOperator.GreaterThan,
            "lte" => ComparisonOperator.LessOrEqualTo,
            "gte" => ComparisonOperator.GreaterOrEqualTo,
            "like" => ComparisonOperator.Like,
            "contains" => ComparisonOperator.Contains,
            "is-defined" => ComparisonOperator.IsDefined,
            _ => ComparisonOperator.Unspecified
        };
    }

    /// <summary>
    /// Property name and order vector pass straight through.
    /// </summary>
    private static OrderByElement ToObrorenType(this DavOrderByElement davOrderByElement)
    {
        return new OrderByElement
        {
            PropertyName = davOrderByElement.PropertyName,
            OrderVector = davOrderByElement.OrderVector
        };
    }

    private static SelectElement ToObrorenType(this DavSelectElement davSelectElement)
    {
        return new SelectElement
        {
            PropertyName = davSelectElement.PropertyName,
            PropertyNameSpace = davSelectElement.PropertyNameSpace
        };
    }

    private static FromElement ToObrorenType(this DavFromElement davFromElement)
    {
        // Scope href, depth and version flag are copied without checking.
        return new FromElement
        {
            ScopeHref = davFromElement.ScopeHref,
            Depth = davFromElement.Depth,
            IncludeVersions = davFromElement.IncludeVersions
        };
    }

    private static List<SelectElement> ToObrorenType(this List<DavSelectElement> davSelectElementList)
    {
        // The list overloads convert eagerly with ToList, and a null list would throw from Select.
        return davSelectElementList.Select(d => d.ToObrorenType()).ToList();
    }

    private static List<WhereElement> ToObrorenType(this List<DavWhereElement> davWhereElementList)
    {
        return davWhereElementList.Select(w => w.ToObrorenType()).ToList();
    }

    private static List<OrderByElement> ToObrorenType(this List<DavOrderByElement> davOrderByElementList)
    {
        return davOrderByElementList.Select(o => o.ToObrorenType()).ToList();
    }

    public static SearchParameters ToObrorenType(this DavSearchParameters davSearchParameters)
    {
        // Each part converts on its own. All four parts must be non-null, because none of the
        // overloads here checks for null.
        return new SearchParameters
        {
            SelectElements = davSearchParameters.SelectElements.ToObrorenType(),
            FromElement = davSearchParameters.FromElement.ToObrorenType(),
            WhereElements = davSearchParameters.WhereElements.ToObrorenType(),
            OrderByElements = davSearchParameters.OrderByElements.ToObrorenType()
        };
    }
}
