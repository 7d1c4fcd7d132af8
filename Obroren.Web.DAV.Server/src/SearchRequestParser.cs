/*
 * Turns a search request body into SearchParameters, choosing the path by the first character of
 * the trimmed body. A body starting with '{' is JSON, which Json.NET converts to XML and which is
 * then parsed like a '<' body. Anything else is treated as a free-text term searched under
 * scopePath. XML parsing reads the select, from, where and orderby parts from fixed absolute paths
 * under /searchrequest/basicsearch, each filling its own part of the result. Where conditions come
 * out as a flat list in which each comparison carries the name of its enclosing logical operator.
 */
using Obroren.Abstractions;
using Obroren.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Obroren.Web.DAV.Server
{
    public static class SearchRequestParser
    {
        #region Public Methods

        public static SearchParameters ParseQuery(string scopePath, string queryString)
        {
            // Null, empty and all-whitespace queries all end in the NoContent exception below.
            if (String.IsNullOrEmpty(queryString))
            {
                queryString = "";
            }

            queryString = queryString.Trim();
            if (queryString.Length == 0)
                throw new ObrorenException(HttpStatusCode.NoContent, "Invalid Search Query.");

            var result = new SearchParameters();
            if (queryString.StartsWith("{"))
            {
                // Json.NET builds the XML root from the top-level property name. The JSON is
                // therefore expected in the form {"searchrequest": {...}} so that it matches the
                // XPaths used later.
                var convertedString = JsonConvert.DeserializeXNode(queryString).ToString();
                ParseXmlQuery(result, convertedString);
            }
            else if (queryString.StartsWith("<"))
            {
                ParseXmlQuery(result, queryString);
            }
            else
            {
                PrepareFreeText(scopePath, result, queryString);
            }

            return result;
        }

        /// <summary>
        /// Free text becomes three OR conditions over the whole scope at infinite depth: content
        /// containing the text, displayname LIKE *text*, and description containing the text. For
        /// "report", the displayname literal is "*report*".
        /// </summary>
        private static void PrepareFreeText(string scopePath, SearchParameters sr, string queryString)
        {
            sr.FromElement.ScopeHref = scopePath;
            sr.FromElement.depth = "infinity";

            var we1 = new WhereElement()
            {
                log_op = "OR",
                comp_op = "CONTAINS",
                literal = queryString
            };

            sr.WhereElements.Add(we1);

            var we2 = new WhereElement()
            {
                log_op = "OR",
                propertyName = "displayname",
                comp_op = "LIKE",
                literal = "*" + queryString + "*"
            };

            sr.WhereElements.Add(we2);

            var we3 = new WhereElement()
            {
                log_op = "OR",
                propertyName = "description",
                comp_op = "CONTAINS",
                literal = queryString
            };

            sr.WhereElements.Add(we3);
        }

        #endregion Public Methods

        #region Private Methods

        private static void ParseXmlQuery(SearchParameters sr, string xmlQuery)
        {
            // The XPaths used below carry no namespace prefixes, so they match only elements
            // without a namespace in the document returned here.
            var xd = XmlHelper.RemoveXmlns(xmlQuery);
            ParseSelectNode(xd, sr.SelectElements);
            ParseFromNode(sr.FromElement, xd);
            ParseWhereNode(xd, sr.WhereElements);
            ParseOrderByNode(xd, sr.OrderByElements);
        }

        private static void ParseOrderByNode(XDocument xDoc, List<OrderByElement> orderbyElements)
        {
            var ele = xDoc.XPathSelectElements("/searchrequest/basicsearch/orderby/order");
            if (ele == null)
            {
                return;
            }

            foreach (XElement el in ele)
            {
                // Each order element adds one entry, and the entries keep document order.
                orderbyElements.Add(ParseOrderNode(el));
            }
        }

        private static OrderByElement ParseOrderNode(XElement xElem)
        {
            var orderElement = new OrderByElement();
            foreach (XElement el in xElem.Elements())
            {
                // Only the first child of prop names the property. If both ascending and
                // descending appear, the later one wins, and if neither appears, orderVector is
                // left unset.
                if (el.Name.LocalName.Equals("prop", StringComparison.OrdinalIgnoreCase)
                    && el.HasElements)
                {
                    orderElement.propertyName = el.Elements().First().Name.LocalName;
                }

                if (el.Name.LocalName.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                   || el.Name.LocalName.Equals("descending", StringComparison.OrdinalIgnoreCase))
                {
                    orderElement.orderVector = el.Name.LocalName;
                }
            }

            return orderElement;
        }

        private static void ParseWhereNode(XDocument xDoc, List<WhereElement> whereElements)
        {
            var whereEle = xDoc.XPathSelectElement("/searchrequest/basicsearch/where");
            if (whereEle == null)
            {
                return;
            }

            EvalWhereLogicalOperators(whereElements, whereEle);
        }

        /// <summary>
        /// Walks only one level of logical operators. An or element holding eq and like gives two
        /// conditions, each with log_op set to "or", the element's own name. A where element
        /// holding eq directly, with no logical child, gives one condition with log_op "and". When
        /// a logical child exists, comparisons placed directly under where are not read.
        /// </summary>
        private static void EvalWhereLogicalOperators(List<WhereElement> whereElements, XElement whereElement)
        {
            if (!whereElement.HasElements)
            {
                return;
            }

            bool hasCompOp = false;
            foreach (var x in whereElement.Elements())
            {
                if (IsLogicalOperator(x.Name.LocalName))
                {
                    hasCompOp = true;
                    EvalWhereComparisonOperators(whereElements, x.Name.LocalName, x);
                }
            }

            if (!hasCompOp)
            {
                EvalWhereComparisonOperators(whereElements, "and", whereElement);
            }
        }

        /// <summary>
        /// Names are matched while ignoring case, but comp_op and log_op keep the element name as
        /// written. An eq element therefore yields "eq", while free text yields "CONTAINS".
        /// </summary>
        private static string[] OpList = new[] { "EQ", "CONTAINS", "LT", "GT", "LTE", "GTE", "LIKE", "ISDEFINED" };

        private static string[] LogicalOperators = new string[] { "AND", "OR", "NOT" };

        private static bool IsLogicalOperator(string op)
        {
            return IsStringExistsX(op, LogicalOperators);
        }

        private static bool IsOperator(string op)
        {
            return IsStringExistsX(op, OpList);
        }

        private static bool IsStringExistsX(string str, string[] arr)
        {
            foreach (var x in arr)
            {
                if (x.Equals(str, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static void EvalWhereComparisonOperators(List<WhereElement> whereElements, string logical_op, XElement whereElement)
        {
            bool hasCompOp = false;
            foreach (var x in whereElement.Elements())
            {
                if (IsOperator(x.Name.LocalName))
                {
                    hasCompOp = true;
                    whereElements.Add(EvalWhereProps(logical_op, x.Name.LocalName, x));
                }
            }

            // An element with no comparison child is read as a single eq whose prop and literal
            // sit directly under it. A nested logical element, such as an or inside an and, also
            // ends up here and yields a condition with neither prop nor literal set.
            if (!hasCompOp)
            {
                whereElements.Add(EvalWhereProps(logical_op, "eq", whereElement));
            }
        }

        private static WhereElement EvalWhereProps(string logical_op, string comp_op, XElement whereElement)
        {
            var whreEle = new WhereElement();
            whreEle.log_op = logical_op;
            whreEle.comp_op = comp_op;
            foreach (var x in whereElement.Elements())
            {
                if (x.Name.LocalName.Equals("prop", StringComparison.OrdinalIgnoreCase) && x.HasElements)
                {
                    // As with ordering, the first child of prop names the property. The literal
                    // takes the element's full text, including the text of any nested elements.
                    whreEle.propertyName = x.Elements().First().Name.LocalName;
                }

                if (x.Name.LocalName.Equals("literal", StringComparison.OrdinalIgnoreCase))
                {
                    whreEle.literal = x.Value;
                }
            }

            return whreEle;
        }

        private static void ParseFromNode(FromElement fromElement, XDocument xDoc)
        {
            // A missing href or depth becomes an empty string, and include-versions counts only by
            // its presence.
            fromElement.ScopeHref = GetNodeValue(xDoc, "/searchrequest/basicsearch/from/scope/href");
            fromElement.depth = GetNodeValue(xDoc, "/searchrequest/basicsearch/from/scope/depth");
            fromElement.include_versions = xDoc.XPathSelectElement("/searchrequest/basicsearch/from/scope/include-versions") != null;
        }

        private static void ParseSelectNode(XDocument xDoc, List<SelectElement> selectElements)
        {
            // An allprop select leaves selectElements empty, which is the same result as having no
            // select part at all.
            var xEle = xDoc.XPathSelectElement("/searchrequest/basicsearch/select/allprop");
            if (xEle != null)
            {
                return;
            }

            var ne = xDoc.XPathSelectElement("/searchrequest/basicsearch/select/prop");
            if (ne == null)
            {
                return;
            }

            var nodes = ne.Nodes();
            foreach (var x in nodes)
            {
                if ((x.NodeType == XmlNodeType.Element))
                {
                    var sele = new SelectElement();
                    sele.propertyName = ((XElement)x).Name.LocalName;
                    // Takes the default namespace in scope for the element, which is empty unless
                    // one is declared.
                    sele.propertyNS = ((XElement)x).GetDefaultNamespace().NamespaceName;
                    selectElements.Add(sele);
                }
            }
        }

        private static string GetNodeValue(XDocument xDoc, string xPath)
        {
            var xEle = xDoc.XPathSelectElement(xPath);
            if (xEle != null)
            {
                return xEle.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion Private Methods
    }
}
