/*
 * Holds invitee email addresses, read from repeated email elements or the "email" JSON array;
 * unlike its sibling types, its XML root allows a nil element.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    [XmlRoot(Namespace = "DAV:", IsNullable = true, ElementName = "emails")]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class InvitationList : IInvitationList
    {
        [JsonProperty("email")]
        [XmlElement("email")]
        public string[] Emails
        {
            get;
            set;
        }
    }
}
