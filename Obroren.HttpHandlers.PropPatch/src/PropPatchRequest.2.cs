/*
 * Turns a PROPPATCH request body into a list of PatchSection objects. The constructor picks the
 * input format from the accept type: a JSON body is first converted to an XML tree, any other body
 * is parsed as XML, and both go through the same element walk in PropPatchRequestHelper. Any
 * failure while parsing, including malformed input or a duplicate property name, is rethrown as a
 * DAVException with status 400 and the inner message appended.
 */
using System.Net;
using System.Xml.Linq;

using Newtonsoft.Json;

using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.HelperLibrary;

namespace Obroren.HttpHandlers
{
    public class PropPatchRequest
    {
        private readonly List<PatchSection> _patchSections;
        private readonly EnumAcceptType _acceptType;
        private readonly IDavResourcePath _resourcePath;

        public IDavResourcePath ResourcePath => this._resourcePath;

        public EnumAcceptType AcceptType => this._acceptType;

        public List<PatchSection> PatchSections => this._patchSections;

        public PropPatchRequest(EnumAcceptType acceptType, IDavResourcePath resourcePath, string requestBody)
        {
            try
            {
                this._patchSections = new List<PatchSection>();
                this._acceptType = acceptType;
                this._resourcePath = resourcePath;
                if (this._acceptType == EnumAcceptType.JSON)
                {
                    // The root of the converted tree plays the same role as the XML root element;
                    // a null root yields an empty list.
                    this._patchSections = PropPatchRequestHelper.ParseRequest(JsonConvert.DeserializeXNode(requestBody, null, true)?.Root);
                }
                else
                {
                    this._patchSections = PropPatchRequestHelper.ParseRequest(XDocument.Parse(requestBody)?.Root);
                }
            }
            catch (Exception ex)
            {
                throw new DAVException(HttpStatusCode.BadRequest, Resources.BadRequest + ". Error occured while parsing request string. Error: " + ex.Message);
            }
        }
    }

    internal static class PropPatchRequestHelper
    {
        /// <summary>
        /// Expects root, then a method element, then any wrapper element, then the property
        /// elements. The wrapper's own name is not checked, and root children that are not known
        /// method names are skipped.
        /// </summary>
        public static List<PatchSection> ParseRequest(XElement? requestXml)
        {
            List<PatchSection> result = new List<PatchSection>();
            if (requestXml == null)
            {
                return result;
            }

            IEnumerable<XElement> requestXmlElements = requestXml.Elements();

            foreach (XElement xElement in requestXmlElements)
            {
                string ms = xElement.Name.LocalName.ToLowerInvariant();
                // The method name is matched with ordinal, case-sensitive comparison, but the
                // PatchSection stores it lowercased.
                if (StringOperations.IsStringInArray(xElement.Name.LocalName, Obroren.WebDAV.Base.Literals.PropPatchMethods.AllInArray, StringComparison.Ordinal))
                {
                    // machrovat muzu az po zjisteni, zda nazev je jednim z nazvu pro PROPPATCH.
                    PatchSection methods = new PatchSection(ms);

                    // elements jsou v rozsahu set, remove.
                    IEnumerable<XElement> methodsElements = xElement.Elements();
                    foreach (XElement parameters in methodsElements)
                    {
                        IEnumerable<XElement> collection = parameters.Elements();
                        foreach (XElement element in collection)
                        {
                            // Property names are lowercased, so names differing only in case
                            // collide; Dictionary.Add then throws, and the constructor turns that
                            // into a 400.
                            string paramName = element.Name.LocalName.ToLowerInvariant();
                            if (paramName.StartsWith("meta.", StringComparison.OrdinalIgnoreCase) || paramName == "cutoff")
                            {
                                // tato vlastnost je tvorena jako slovnik hodnot..
                                Dictionary<string, object> metaValues = new Dictionary<string, object>();
                                // Each child's local name, with its namespace dropped, maps to its
                                // text, and a repeated child name also makes Add throw. For
                                // example, a meta.tags element with children a and b becomes a
                                // dictionary with keys a and b holding their texts.
                                foreach (XElement metaChildValues in element.Elements())
                                {
                                    if (metaChildValues.GetType() == typeof(XElement))
                                    {
                                        metaValues.Add(metaChildValues.Name.LocalName, metaChildValues.Value);
                                    }
                                }

                                methods.Parameters.Add(paramName, metaValues);
                            }
                            else
                            {
                                // XElement.Value joins the text of the element and all its
                                // descendants.
                                string elemValue = element.Value;
                                methods.Parameters.Add(paramName, elemValue);
                            }
                        }
                    }

                    // A method block with no property elements is still added, with an empty
                    // parameter map.
                    result.Add(methods);
                }
            }

            return result;
        }
    }
}
