/*
 * Model of a search request: selected properties, a scope with depth, conditions, ordering and a
 * result limit, held as plain string and int fields that default to string.Empty or 0 rather than
 * null. SearchParameters creates its collections empty, and its properties hand out those same
 * instances, so a query is built by adding elements to them in place.
 */
using System.Collections.Generic;

namespace Obroren.Abstractions
{
    /// <summary>
    /// One property to return, identified by namespace and name.
    /// </summary>
    public class SelectElement
    {
        public string propertyNS = string.Empty;
        public string propertyName = string.Empty;
    }

    public enum DepthType
    {
        ResourceOnly,
        ResourceChildren,
        Infinity,
        ResourceChildrenNoRoot,
        InfinityNoRoot
    }

    /// <summary>
    /// Search scope: ScopeHref gives the starting location, and depth is held as a string.
    /// </summary>
    public class FromElement
    {
        public string ScopeHref = string.Empty;
        public bool include_versions = false;
        public string depth = string.Empty;
    }

    /// <summary>
    /// One condition, made of comparison and logical operator strings, a property name and a
    /// literal value.
    /// </summary>
    public class WhereElement
    {
        public string comp_op = string.Empty;
        public string log_op = string.Empty;
        public string propertyName = string.Empty;
        public string literal = string.Empty;
    }

    public class OrderByElement
    {
        public string propertyName = string.Empty;
        public string orderVector = string.Empty;
    }

    public class LimitElement
    {
        public int nresults = 0;
    }

    public class SearchParameters
    {
        private List<SelectElement> _selectedFieldList;
        private FromElement _fromElements;
        private List<WhereElement> _whereElements;
        private List<OrderByElement> _orderByElements;
        private List<LimitElement> _limitByElements;

        /// <summary>
        /// Starts every list empty and FromElement with empty strings, so the getters below never
        /// return null.
        /// </summary>
        public SearchParameters()
        {
            _selectedFieldList = new List<SelectElement>();
            _fromElements = new FromElement();
            _whereElements = new List<WhereElement>();
            _orderByElements = new List<OrderByElement>();
            _limitByElements = new List<LimitElement>();
        }

        /// <summary>
        /// Returns the live list, not a copy; adding to it changes this query.
        /// </summary>
        public List<SelectElement> SelectElements => _selectedFieldList;

        public List<WhereElement> WhereElements => _whereElements;

        public FromElement FromElement => _fromElements;

        public List<OrderByElement> OrderByElements => _orderByElements;
    }

    /// <summary>
    /// Operator codes as lowercase strings; isDefined maps to the hyphenated "is-defined".
    /// </summary>
    public static class ComparisonOperator
    {
        public const string EQ = "eq";
        public const string LT = "lt";
        public const string GT = "gt";
        public const string LTE = "lte";
        public const string GTE = "gte";
        public const string Like = "like";
        public const string Contains = "contains";
        public const string isDefined = "is-defined";
    }
}
