/*
 * Holds the privileges of a deny part, each a repeated privilege element or an item of the
 * "privilege" JSON array.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    [XmlRoot(Namespace = "DAV:", IsNullable = false, ElementName = "deny")]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class DenyData : IDenyData
    {
        [JsonProperty("privilege")]
        [XmlElement("privilege")]
        public PrivilegeData[] Privileges
        {
            get;
            set;
        }

        /// <summary>
        /// Reads return the stored array. Writes copy the element references into a new
        /// PrivilegeData[], so elements must be PrivilegeData instances, and null clears the list.
        /// </summary>
        IPrivilegeData[] IDenyData.Privileges
        {
            get
            {
                IPrivilegeData[] privileges = Privileges;
                return privileges;
            }
            set
            {
                if (value == null)
                {
                    Privileges = null;
                }
                else
                {
                    Privileges = new PrivilegeData[value.Length];
                    value.CopyTo(Privileges, 0);
                }
            }
        }
    }
}
