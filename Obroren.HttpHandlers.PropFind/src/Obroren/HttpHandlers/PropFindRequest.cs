/*
 * Holds one parsed PROPFIND request: the virtual directory, target path, content and accept types,
 * depth, and which properties the client asked for. The full constructor reads the body,
 * converting JSON to XML first, and ParseXml sets the request type and name list from the root's
 * children. Any failure comes back as a single Exception that carries the parse message. Property
 * gathering calls IsPropRequested to decide which properties to fetch.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Obroren.HttpHandlers
{
    public class PropFindRequest : IPropFindRequest
    {
        private readonly string _virtualDirectory;
        private IDavResourcePath _resourcePath;
        private readonly EnumContentType _contentType;
        private readonly EnumAcceptType _acceptType;
        private readonly DepthType _depth;
        /// <summary>
        /// Defaults to AllProperties. An empty body, or a root with none of the recognized
        /// children, keeps this value.
        /// </summary>
        private PropertyRqType _propertyRqType = PropertyRqType.AllProperties;
        /// <summary>
        /// Holds local names only, with namespaces dropped. It is filled only when the body has a
        /// prop element.
        /// </summary>
        private readonly IList<string> _propertyNameList;

        public string VirtualDirectory { get { return _virtualDirectory; } }
        /// <summary>
        /// Only the resource path can be replaced after construction, through the interface setter.
        /// </summary>
        IDavResourcePath IPropFindRequest.ResourcePath { get { return _resourcePath; } set { _resourcePath = value; } }

        EnumContentType IPropFindRequest.ContentType { get => _contentType; }

        EnumAcceptType IPropFindRequest.AcceptType { get => _acceptType; }

        DepthType IPropFindRequest.Depth { get => _depth; }

        PropertyRqType IPropFindRequest.PropertyRequestType { get => _propertyRqType; }

        IList<string> IPropFindRequest.PropertyNameList { get => _propertyNameList; }


        public PropFindRequest(string virtualDirectory, IDavResourcePath resourcePath, PropertyRqType propertyRqType)
        {
            // Trailing slashes are removed, so "/dav/" is stored as "/dav".
            _virtualDirectory = virtualDirectory.TrimEnd('/');
            _resourcePath = resourcePath;
            _propertyNameList = new List<string>();
            _propertyRqType = propertyRqType;
        }

        public PropFindRequest(string virtualDirectory, IDavResourcePath resourcePath, EnumContentType contentType, EnumAcceptType acceptType, DepthType depth, string requestBody)
        {
            try
            {
                _virtualDirectory = virtualDirectory.TrimEnd('/');
                _propertyNameList = new List<string>();
                _contentType = contentType;
                _acceptType = acceptType;
                _resourcePath = resourcePath;
                _depth = depth;

                // With an empty body the request type stays AllProperties.
                if (!string.IsNullOrEmpty(requestBody))
                {
                    if (_contentType == EnumContentType.JSON)
                    {
                        // The JSON is turned into an XDocument and then read by the same XML
                        // rules.
                        XDocument xDoc = JsonConvert.DeserializeXNode(requestBody, null, true);
                        ParseXml(xDoc);
                    }
                    else
                    {
                        XDocument xDoc = XDocument.Parse(requestBody);
                        ParseXml(xDoc);
                    }
                }
            }
            catch (Exception ex)
            {
                // The handler returns this wrapped message in its 400 response.
                throw new Exception($"Error occured while parsing request string. Error: {ex.Message}");
            }
        }

        private void ParseXml(XDocument xDoc)
        {
            if (xDoc == null)
            {
                return;
            }

            if (xDoc.Root == null)
            {
                return;
            }

            // Checks run in a fixed order, and the first match wins: prop, then propname or
            // propnames, then allprop. Example: <propfind><prop><getetag/><acl/></prop></propfind>
            // gives NamedProperties with the list getetag, acl.
            var prop = xDoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "prop");

            if (prop != null)
            {
                _propertyRqType = PropertyRqType.NamedProperties;

                foreach (var el in prop.Elements())
                {
                    _propertyNameList.Add(el.Name.LocalName);
                }

                return;
            }

            if (xDoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "propname" || e.Name.LocalName == "propnames") != null)
            {
                _propertyRqType = PropertyRqType.PropertyNames;
                return;
            }

            if (xDoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "allprop") != null)
            {
                _propertyRqType = PropertyRqType.AllProperties;
                return;
            }
        }

        /// <summary>
        /// needSpesific marks properties that allprop does not cover. Under AllProperties the list
        /// is empty, so such a name is never found; under PropertyNames every call returns false
        /// for the same reason. Example: NamedProperties with [acl] gives true for ("acl", true)
        /// and false for ("getetag", false).
        /// </summary>
        public bool IsPropRequested(string localName, bool needSpesific)
        {
            if (_propertyRqType == PropertyRqType.AllProperties && !needSpesific)
            {
                return true;
            }

            return _propertyNameList.Contains(localName);
        }
    }
}
