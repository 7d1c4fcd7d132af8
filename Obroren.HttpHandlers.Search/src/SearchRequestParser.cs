/*
 * Turns the body of a SEARCH request into DavSearchParameters. ParseQuery picks the format from
 * the first non-blank character: JSON is converted to XML and then handled as XML, and anything
 * else becomes a fixed free-text search. XML is stripped of namespaces and read through fixed
 * XPath paths under searchrequest/basicsearch. The select, from, where and orderby parsers each
 * read that same document on their own, and a missing section gives an empty list or empty strings
 * rather than an error. Operator names keep the case in which they were written.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Obroren.HttpHandlers
{
    /// <summary>
    /// Parses rfc5323 search requests to DavSearchParameters
    /// </summary>
    internal static class SearchRequestParser
    {
        private static readonly string[] OpList = { "EQ", "CONTAINS", "LT", "GT", "LTE", "GTE", "LIKE", "ISDEFINED" };
        private static readonly string[] LogicalOperators = { "AND", "OR", "NOT" };

        /// <summary>
        /// Parses the query string to DavSearchParameters
        /// The query can be json format, xml or free text. The it will try to guess which format.
        /// </summary>
        /// <param name="queryString">Search query</param>
        /// <returns>DavSearchParameters</returns>
        public static DavSearchParameters? ParseQuery(string? scopePath, string? queryString)
        {
            // Null, empty and whitespace-only queries all end in a null result.
            if (string.IsNullOrEmpty(queryString))
                queryString = "";

            queryString = queryString.Trim();
            if (queryString.Length == 0)
            {
                return null;
            }

            if (queryString.StartsWith("{"))
            {
                // Newtonsoft builds the XML tree with no extra root name, so the JSON object needs
                // a single top-level property such as searchrequest to form the root that the
                // XPath paths expect.
                var x = JsonConvert.DeserializeXNode(queryString, null, false);
                if (x == null)
                    return null;

                return ParseXmlQuery(x.ToString());
            }

            if (queryString.StartsWith("<"))
            {
                return ParseXmlQuery(queryString);
            }

            // Any text that starts with neither { nor < is treated as free text.
            return PrepareFreeText(scopePath, queryString);
        }

        /// <summary>
        /// For the query report this yields three OR conditions: contains on any property with
        /// report, like on displayname with *report*, and contains on description with report. The
        /// search goes to infinite depth below the request path and excludes versions.
        /// </summary>
        private static DavSearchParameters PrepareFreeText(string? scopePath, string queryString)
        {
            return new DavSearchParameters()
            {
                FromElement = new()
                {
                    ScopeHref = scopePath,
                    Depth = "infinity",
                    IncludeVersions = false
                },
                WhereElements = new List<DavWhereElement> {
                    new() {
                        LogicalOperator = "OR",
                        ComparisonOperator = "contains",
                        Literal = queryString
                    },
                    new () {
                        LogicalOperator = "OR",
                        ComparisonOperator = "like",
                        PropertyName = "displayname",
                        Literal = $"*{queryString}*",
                    },
                    new () {
                        LogicalOperator = "OR",
                        ComparisonOperator = "contains",
                        PropertyName = "description",
                        Literal = queryString
                    }
                }
            };
        }

        private static DavSearchParameters ParseXmlQuery(string xmlQuery)
        {
            var xmlDoc = RemoveXmlns(xmlQuery);

            return new DavSearchParameters()
            {
                SelectElements = ParseSelectNode(xmlDoc),
                FromElement = ParseFromNode(xmlDoc),
                WhereElements = ParseWhereNode(xmlDoc),
                OrderByElements = ParseOrderByNode(xmlDoc)
            };
        }

        /// <summary>
        /// Removes namespace declarations below the root and renames every element, the root
        /// included, to its local name, so the unprefixed XPath paths match whatever prefix or
        /// default namespace the client used. Declarations on the root element itself stay in
        /// place.
        /// </summary>
        public static XDocument RemoveXmlns(string xml)
        {
            var xdoc = XDocument.Parse(xml);
            if (xdoc.Root == null)
                return xdoc;

            xdoc.Root.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();

            foreach (var elem in xdoc.Descendants())
            {
                elem.Name = elem.Name.LocalName;
            }

            return xdoc;
        }

        private static List<DavOrderByElement> ParseOrderByNode(XDocument xDoc)
        {
            // Each order element becomes one entry, in document order.
            var x = xDoc.XPathSelectElements("/searchrequest/basicsearch/orderby/order");

            var y = new List<DavOrderByElement>();
            if (x == null)
                return y;

            foreach (var entry in x)
            {
                y.Add(ParseOrderNode(entry));
            }
            return y;
        }

        /// <summary>
        /// The property is the first child of prop, and the direction is the element name ascending
        /// or descending as written. If several appear, the last one wins; if none appears, the
        /// default is left.
        /// </summary>
        private static DavOrderByElement ParseOrderNode(XElement xElem)
        {
            var orderByElement = new DavOrderByElement();

            foreach (var el in xElem.Elements())
            {
                if (el.Name.LocalName.Equals("prop", StringComparison.OrdinalIgnoreCase) && el.HasElements)
                {
                    orderByElement.PropertyName = el.Elements().First().Name.LocalName;
                }

                if (el.Name.LocalName.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                    || el.Name.LocalName.Equals("descending", StringComparison.OrdinalIgnoreCase))
                {
                    orderByElement.OrderVector = el.Name.LocalName;
                }
            }

            return orderByElement;
        }

        /// <summary>
        /// rfc5323 where
        /// </summary>
        private static List<DavWhereElement> ParseWhereNode(XDocument xDoc)
        {
            var x = xDoc.XPathSelectElement("/searchrequest/basicsearch/where");
            if (x == null)
            {
                return new List<DavWhereElement>();
            }

            return EvalWhereLogicalOperators(x);
        }

        /// <summary>
        /// Only direct children of where are checked for and, or and not, and each match adds its
        /// comparisons tagged with its own name. For example,
        /// &lt;where&gt;&lt;or&gt;&lt;eq/&gt;&lt;like/&gt;&lt;/or&gt;&lt;/where&gt; gives or/eq and
        /// or/like. Deeper nesting is not followed, and comparisons beside a logical operator are
        /// skipped.
        /// </summary>
        private static List<DavWhereElement> EvalWhereLogicalOperators(XElement whereElement)
        {
            var whereElements = new List<DavWhereElement>();
            if (!whereElement.HasElements)
                return whereElements;

            bool hasLogicalOperator = false;
            foreach (var elm in whereElement.Elements())
            {
                if (IsLogicalOperator(elm.Name.LocalName))
                {
                    hasLogicalOperator = true;
                    EvalWhereComparisonOperators(whereElements, elm.Name.LocalName, elm);
                }
            }

            // With no logical operator, the where element itself holds the comparisons, and they
            // are tagged and.
            if (!hasLogicalOperator)
            {
                EvalWhereComparisonOperators(whereElements, "and", whereElement);
            }

            return whereElements;
        }

        private static bool IsLogicalOperator(string op)
        {
            return IsStringExistsX(op, LogicalOperators);
        }

        private static bool IsOperator(string op)
        {
            return IsStringExistsX(op, OpList);
        }

        /// <summary>
        /// Matching ignores case, so EQ, eq and Eq are all accepted.
        /// </summary>
        private static bool IsStringExistsX(string str, string[] arr)
        {
            foreach (var x in arr)
            {
                if (x.Equals(str, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        private static void EvalWhereComparisonOperators(List<DavWhereElement> whereElements, string logical_op, XElement whereElement)
        {
            bool hasComparisonOperator = false;
            foreach (var elm in whereElement.Elements())
            {
                if (IsOperator(elm.Name.LocalName))
                {
                    hasComparisonOperator = true;
                    whereElements.Add(EvalWhereProps(logical_op, elm.Name.LocalName, elm));
                }
            }

            // A container with no recognised comparison is read as one eq condition that takes
            // prop and literal from its own children, so
            // <not><prop><x/></prop><literal>1</literal></not> gives not/eq on x.
            if (!hasComparisonOperator)
            {
                whereElements.Add(EvalWhereProps(logical_op, "eq", whereElement));
            }
        }

        /// <summary>
        /// The literal is the element's full text. If prop or literal appears more than once, the
        /// last one is kept, and a missing one leaves that field unset.
        /// </summary>
        private static DavWhereElement EvalWhereProps(string logical_op, string comp_op, XElement xmlWhereElement)
        {

            var whereElement = new DavWhereElement()
            {
                LogicalOperator = logical_op,
                ComparisonOperator = comp_op
            };

            foreach (var elm in xmlWhereElement.Elements())
            {
                if (elm.Name.LocalName.Equals("prop", StringComparison.OrdinalIgnoreCase) && elm.HasElements)
                {
                    whereElement.PropertyName = elm.Elements().First().Name.LocalName;
                }

                if (elm.Name.LocalName.Equals("literal", StringComparison.OrdinalIgnoreCase))
                {
                    whereElement.Literal = elm.Value;
                }
            }

            return whereElement;
        }

        /// <summary>
        /// A missing href or depth becomes an empty string, and versions are included whenever the
        /// include-versions element exists, whatever its content.
        /// </summary>
        private static DavFromElement ParseFromNode(XDocument xDoc)
        {
            return new DavFromElement()
            {
                ScopeHref = GetNodeValue(xDoc, "/searchrequest/basicsearch/from/scope/href"),
                Depth = GetNodeValue(xDoc, "/searchrequest/basicsearch/from/scope/depth"),
                IncludeVersions = xDoc.XPathSelectElement("/searchrequest/basicsearch/from/scope/include-versions") != null
            };
        }

        /// <summary>
        /// rfc5323 select
        /// </summary>
        private static List<DavSelectElement> ParseSelectNode(XDocument xDoc)
        {
            var y = new List<DavSelectElement>();
            // Both allprop and a missing prop element give an empty list, so callers cannot tell
            // them apart.
            if (xDoc.XPathSelectElement("/searchrequest/basicsearch/select/allprop") != null)
            {
                return y;
            }

            var props = xDoc.XPathSelectElement("/searchrequest/basicsearch/select/prop");
            if (props == null)
                return y;

            foreach (var entry in props.Elements())
            {
                if (entry.NodeType == XmlNodeType.Element)
                {
                    // The namespace is the default one still in scope; after RemoveXmlns only a
                    // declaration on the root can supply it, and without one it is empty.
                    var x = new DavSelectElement()
                    {
                        PropertyName = entry.Name.LocalName,
                        PropertyNameSpace = entry.GetDefaultNamespace().NamespaceName
                    };
                    y.Add(x);
                }
            }
            return y;
        }

        private static string GetNodeValue(XDocument xDoc, string xPath)
        {
            var node = xDoc.XPathSelectElement(xPath);

            // Value joins all text beneath the node, and a missing node gives an empty string.
            return node?.Value ?? string.Empty;
        }

    }
}
