/*
 * Defines the body of a WebDAV ACL request as classes that both XmlSerializer and Newtonsoft.Json
 * can fill. An ACLRequest wraps one ACLRequestData, which holds an array of ACEData entries. Each
 * entry names a principal, may carry grant and deny privilege lists, and has extra fields for a
 * password, an expiration date and an invitation list of emails. Deserialize chooses the format
 * from the accept type. JSON text is read as a whole ACLRequest with a top-level "acl" property.
 * Any other type is parsed as XML whose root is the acl element in the DAV: namespace, and the
 * result is then wrapped in a new ACLRequest.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Obroren.Web.DAV.Server
{
    public class ACLRequest
    {
        /// <summary>
        /// Backing field. The constructor sets it to an empty ACLRequestData, so a new request
        /// starts with data.
        /// </summary>
        ACLRequestData _aclRequestData;
        [XmlElement("acl")]
        [JsonProperty("acl")]
        public ACLRequestData ACLRequestData
        {
            // If the field has been set to null, each read returns a fresh empty ACLRequestData
            // without storing it, so changes made to that returned object are not kept.
            get
            {
                return _aclRequestData != null ?
                    _aclRequestData : new ACLRequestData();
            }
            set { _aclRequestData = value; }
        }

        public ACLRequest()
        {
            _aclRequestData = new ACLRequestData();
        }

        /// <summary>
        /// The JSON branch deserializes the outer ACLRequest, so its text has the form
        /// {"acl":{"ace":[...]}}. The XML branch uses a serializer for ACLRequestData itself, so
        /// its text starts at &lt;acl xmlns="DAV:"&gt; with no outer wrapper. Parse errors from
        /// either library reach the caller.
        /// </summary>
        public static ACLRequest Deserialize(EnumAcceptType acceptType, string rqString)
        {
            if (acceptType == EnumAcceptType.JSON)
                return JsonConvert.DeserializeObject<ACLRequest>(rqString);
            else
            {
                var acl = new ACLRequest();
                var aclSerializer = new XmlSerializer(typeof(ACLRequestData));

                acl.ACLRequestData = (ACLRequestData)
                    aclSerializer.Deserialize(new StringReader(rqString));

                return acl;
            }
        }
    }

    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "acl", IsNullable = false)]
    public class ACLRequestData
    {
        ACEData[] _aces;

        /// <summary>
        /// XmlElement on an array makes each ACE a repeated &lt;ace&gt; child directly under
        /// &lt;acl&gt;, with no wrapping list element. In JSON the entries form the "ace" array.
        /// </summary>
        [XmlElement("ace")]
        [JsonProperty("ace")]
        public ACEData[] aces
        {
            get { return _aces; }
            set { _aces = value; }
        }
    }

    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "ace", IsNullable = false)]
    public class ACEData
    {
        /// <summary>
        /// Principal, grant, deny and password have no name attributes, so both serializers use the
        /// property names as element and key names. Nothing here requires exactly one of grant or
        /// deny.
        /// </summary>
        public PrincipalData principal { get; set; }
        public GrantData grant { get; set; }
        public DenyData deny { get; set; }
        public string password { get; set; }
        [XmlElement("expirationDate")]
        [JsonProperty("expirationDate")]
        public string ExpirationDate { get; set; }
        [XmlElement("invitationList")]
        [JsonProperty("invitationList")]
        public InvitationList InvitationList { get; set; }
    }

    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "emails", IsNullable = true)]
    public class InvitationList
    {
        /// <summary>
        /// Each address is its own &lt;email&gt; element inside invitationList, or one entry of the
        /// "email" array in JSON.
        /// </summary>
        [XmlElement("email")]
        [JsonProperty("email")]
        public string[] Emails { get; set; }
    }

    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "principal", IsNullable = false)]
    public class PrincipalData
    {
        string _principalName;
        [XmlElement(ElementName = "href")]
        [JsonProperty("href")]
        public string PrincipalName
        {
            get
            {
                return _principalName;
            }
            // Trims surrounding whitespace on every assignment, including assignments made by
            // either deserializer, so " abc " is stored as "abc". A null value stays null.
            set
            {
                if (value != null)
                    _principalName = value.Trim();
                else
                    _principalName = value;
            }
        }
    }

    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "grant", IsNullable = false)]
    public class GrantData
    {
        /// <summary>
        /// Privileges appear as repeated &lt;privilege&gt; children of &lt;grant&gt;. DenyData
        /// below uses the same shape for &lt;deny&gt;.
        /// </summary>
        [XmlElement("privilege")]
        [JsonProperty("privilege")]
        public PrivilegeData[] privileges { get; set; }
    }

    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "deny", IsNullable = false)]
    public class DenyData
    {
        [XmlElement("privilege")]
        [JsonProperty("privilege")]
        public PrivilegeData[] privileges { get; set; }
    }

    /// <summary>
    /// A privilege is given by a child element or JSON property with its protocol name. Hyphenated
    /// names such as read-acl are mapped onto the joined property names, and a privilege that is
    /// absent leaves its property null.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "DAV:", ElementName = "privilege", IsNullable = false)]
    public class PrivilegeData
    {
        //read, write, read-acl, write-acl, read-current-user-privilege-set, unlock, bind, unbind, write-content, write-properties, or all.
        public object all { get; set; }
        public object list { get; set; }
        public object preview { get; set; }
        public object read { get; set; }
        [XmlElement(ElementName = "read-acl")]
        [JsonProperty("read-acl")]
        public object readacl { get; set; }
        public object write { get; set; }
        [XmlElement(ElementName = "write-acl")]
        [JsonProperty("write-acl")]
        public object writeacl { get; set; }
        [XmlElement(ElementName = "write-properties")]
        [JsonProperty("write-properties")]
        public object writeproperties { get; set; }
        [XmlElement(ElementName = "write-content")]
        [JsonProperty("write-content")]
        public object writecontent { get; set; }
        public object unlock { get; set; }
        public object bind { get; set; }
        public object unbind { get; set; }
        [XmlElement(ElementName = "read-current-user-privilege-set")]
        [JsonProperty("read-current-user-privilege-set")]
        public object readcurrentuserprivilegeset { get; set; }
    }
}
