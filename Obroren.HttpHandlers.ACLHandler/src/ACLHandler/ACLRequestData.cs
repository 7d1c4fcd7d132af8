/*
 * Holds the access control entries of an acl element, each entry a repeated ace element or an item
 * of the "ace" JSON array.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    [XmlRoot(Namespace = "DAV:", IsNullable = false, ElementName = "acl")]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class ACLRequestData : IACLRequestData
    {
        private ACEData[] _aces;

        [JsonProperty("ace")]
        [XmlElement("ace")]
        public ACEData[] Aces
        {
            get => _aces;
            set
            {
                _aces = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, viewed as IACEData[]. The setter copies the
        /// references into a new ACEData[], so every element must be an ACEData, and null clears
        /// the list.
        /// </summary>
        IACEData[] IACLRequestData.Aces
        {
            get
            {
                IACEData[] aces = _aces;
                return aces;
            }
            set
            {
                if (value == null)
                {
                    _aces = null;
                }
                else
                {
                    _aces = new ACEData[value.Length];
                    value.CopyTo(_aces, 0);
                }
            }
        }
    }
}
