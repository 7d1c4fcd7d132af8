/*
 * Describes one privilege of a grant or deny part and defines the privilege name strings. Each
 * property maps to an element or JSON key spelled the same as its entry in PrivilegeNames. All are
 * typed as object, so the serializers impose no structure on their content. Only the presence of
 * an element or key sets its property.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    [XmlRoot(Namespace = "DAV:", IsNullable = false, ElementName = "privilege")]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class PrivilegeData : IPrivilegeData
    {
        /// <summary>
        /// Several of these may be set at once. Each property stays null when its element or key is
        /// absent from the body.
        /// </summary>
        [JsonProperty("all")]
        [XmlElement("all")]
        public object All { get; set; }

        [JsonProperty("list")]
        [XmlElement("list")]
        public object List { get; set; }

        [JsonProperty("add")]
        [XmlElement("add")]
        public object Add { get; set; }

        [JsonProperty("preview")]
        [XmlElement("preview")]
        public object Preview { get; set; }

        [JsonProperty("read")]
        [XmlElement("read")]
        public object Read { get; set; }

        [JsonProperty("read-content")]
        [XmlElement(ElementName = "read-content")]
        public object ReadContent { get; set; }

        [JsonProperty("read-acl")]
        [XmlElement(ElementName = "read-acl")]
        public object ReadAcl { get; set; }

        [JsonProperty("write")]
        [XmlElement(ElementName = "write")]
        public object Write { get; set; }

        [JsonProperty("write-acl")]
        [XmlElement(ElementName = "write-acl")]
        public object WriteAcl { get; set; }

        [JsonProperty("write-properties")]
        [XmlElement(ElementName = "write-properties")]
        public object WriteProperties { get; set; }

        [JsonProperty("write-content")]
        [XmlElement(ElementName = "write-content")]
        public object WriteContent { get; set; }

        [JsonProperty("unlock")]
        [XmlElement(ElementName = "unlock")]
        public object Unlock { get; set; }

        [JsonProperty("bind")]
        [XmlElement(ElementName = "bind")]
        public object Bind { get; set; }

        [JsonProperty("unbind")]
        [XmlElement(ElementName = "unbind")]
        public object Unbind { get; set; }

        [JsonProperty("read-current-user-privilege-set")]
        [XmlElement(ElementName = "read-current-user-privilege-set")]
        public object ReadCurrentuserPrivilegeSet { get; set; }
    }

    /// <summary>
    /// Constants spelling the privilege element names. Undefined and ReadProperties have no
    /// matching property in PrivilegeData, so a read-properties element in a request body is not
    /// captured by that type.
    /// </summary>
    internal static class PrivilegeNames
    {
        public const string Undefined = "undefined";
        public const string All = "all";
        public const string List = "list";
        public const string Add = "add";
        public const string Preview = "preview";
        public const string Read = "read";
        public const string ReadACL = "read-acl";
        public const string ReadContent = "read-content";
        public const string ReadProperties = "read-properties";
        public const string Write = "write";
        public const string WriteACL = "write-acl";
        public const string WriteProperties = "write-properties";
        public const string WriteContent = "write-content";
        public const string UnLock = "unlock";
        public const string Bind = "bind";
        public const string Unbind = "unbind";
        public const string ReadCurrentUserPrivilegeSet = "read-current-user-privilege-set";
    }
}
