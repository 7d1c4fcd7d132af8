/*
 * Holds the principal of an entry, read from the href element or JSON key.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    [XmlRoot(Namespace = "DAV:", IsNullable = false, ElementName = "principal")]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class PrincipalData : IPrincipalData
    {
        private string _principalName;

        [JsonProperty("href")]
        [XmlElement(ElementName = "href")]
        public string PrincipalName
        {
            get => _principalName;
            set {
                // Surrounding whitespace is trimmed, so " x " is stored as "x". Null is kept as
                // null rather than turned into an empty string.
                if (value != null)
                {
                    _principalName = value.Trim();
                }
                else
                {
                    _principalName = value;
                }
            }
        }
    }
}
