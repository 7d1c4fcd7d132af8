/*
 * Turns a PROPFIND body into a record of which properties the client asked for. The four-argument
 * constructor stores the path, accept type and depth. It then hands the body, converted from JSON
 * to XML when needed, to ParseXml, which sets the request type and fills the name list. HasProp
 * later answers per-property questions from that state. Any failure while parsing is raised as an
 * ObrorenException with status 400. The one-argument constructor does no parsing and leaves the
 * path, accept type and depth at their defaults.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Obroren.Common;

using Obroren.Abstractions;
using Obroren.Base;
using Newtonsoft.Json;

namespace Obroren.Web.DAV.Server.Handlers.PropFind
{
    using Properties = Obroren.Base.Properties;

    public class PropFindRequest : IPropFindRequest
    {
        private ResourcePath _resourcePath;
        private readonly EnumAcceptType _acceptType;
        private readonly DepthType _depth;
        /// <summary>
        /// The value starts as All, so an empty body means all properties. A body with none of
        /// prop, propnames or allprop under its root also means all properties.
        /// </summary>
        private PropertyRqType _propertyRqType = PropertyRqType.All;
        private IList<string> _propertyNameList;

        ResourcePath IPropFindRequest.ResourcePath { get { return _resourcePath; } set { _resourcePath = value; } }
        EnumAcceptType IPropFindRequest.AcceptType { get { return _acceptType; } }
        DepthType IPropFindRequest.Depth { get { return _depth; } }
        PropertyRqType IPropFindRequest.PropertyRequestType { get { return _propertyRqType; } }
        IList<string> IPropFindRequest.PropertyNameList { get { return _propertyNameList; } }

        public PropFindRequest(PropertyRqType propertyRqType)
        {
            _propertyNameList = new List<string>();
            _propertyRqType = propertyRqType;
        }
        public PropFindRequest(ResourcePath resourcePath, EnumAcceptType acceptType,  DepthType depth, string requestBody)
        {
            try
            {
                _propertyNameList = new List<string>();
                _acceptType = acceptType;
                _resourcePath = resourcePath;
                _depth = depth;

                if (!string.IsNullOrEmpty(requestBody))
                {
                    if (_acceptType == EnumAcceptType.JSON)
                    {
                        // With no root name given, Json.NET needs the JSON to have a single
                        // top-level property, which becomes the root element. The true argument
                        // writes array attributes so that arrays survive the conversion.
                        var doc = JsonConvert.DeserializeXNode(requestBody, null, true);
                        this.ParseXml(doc);
                    }
                    else
                    {
                        var doc = XDocument.Parse(requestBody);
                        this.ParseXml(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ObrorenException(HttpStatusCode.BadRequest, Properties.Resources.BadRequest + ". Error occured while parsing request string. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks only the root's direct children, in a fixed order (prop, then propnames, then
        /// allprop), and the first match wins. Names are compared by local name alone, so any
        /// namespace is accepted. Example:
        /// &lt;propfind&gt;&lt;prop&gt;&lt;displayname/&gt;&lt;owner/&gt;&lt;/prop&gt;&lt;/propfind&gt;
        /// gives SelectedProps with the list [displayname, owner].
        /// </summary>
        private void ParseXml(XDocument xDoc)
        {
            var propElement = xDoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == Literals.DavLiterals.Prop);
            if (propElement != null)
            {
                _propertyRqType = PropertyRqType.SelectedProps;
                foreach (var element in propElement.Elements())
                {
                    // Names are stored exactly as sent, with their case kept, and the lookup in
                    // HasProp is case-sensitive.
                    this._propertyNameList.Add(element.Name.LocalName);
                }
    
                return;
            }

            var propName = xDoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == Literals.DavLiterals.PropNames);
            if (propName != null)
            {
                _propertyRqType = PropertyRqType.PropertyNames;
                return;
            }

            var allProp = xDoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == Literals.DavLiterals.AllProp);
            if (allProp != null)
            {
                _propertyRqType = PropertyRqType.All;
                return;
            }
        }

        /// <summary>
        /// For an All request with needSpesific false, every name matches. Otherwise the answer is
        /// membership in the list. That is false for All and PropertyNames requests built here,
        /// because only a prop section fills the list.
        /// </summary>
        bool IPropFindRequest.HasProp(string localName, bool needSpesific)
        {
            if (_propertyRqType == PropertyRqType.All && !needSpesific)
            {
                return true;
            }

            return _propertyNameList.Contains(localName);
        }
    }

}
