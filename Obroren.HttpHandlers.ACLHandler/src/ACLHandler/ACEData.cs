/*
 * Models one access control entry of an ACL request, read from XML in the DAV: namespace or from
 * JSON through the attributes on each property. Each nested part has a concrete public property
 * that the serializers use and an explicit interface property that exposes it as its abstraction.
 * Setting a part through the interface builds a fresh concrete object instead of keeping the
 * caller's one, so the stored parts are always this assembly's types.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    [XmlRoot(Namespace = "DAV:", IsNullable = false, ElementName = "ace")]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class ACEData : IACEData
    {
        [JsonProperty("principal")]
        [XmlElement("principal")]
        public PrincipalData Principal { get; set; }

        IPrincipalData IACEData.Principal
        {
            get
            {
                return Principal;
            }

            set
            {
                // A null principal clears the property; otherwise only the name is carried over,
                // and the PrincipalData setter trims it.
                if (value == null)
                {
                    Principal = default(PrincipalData);
                }
                else
                {
                    Principal = new PrincipalData
                    {
                        PrincipalName = value.PrincipalName
                    };
                }
            }
        }

        [JsonProperty("grant")]
        [XmlElement("grant")]
        public GrantData Grant { get; set; }

        IGrantData IACEData.Grant
        {
            get
            {
                return Grant;
            }

            set
            {
                if (value == null)
                {
                    Grant = default;
                }
                else
                {
                    // The privileges go through the GrantData interface setter, which copies them
                    // into a new array, so later changes to the caller's array are not seen here.
                    // Every element must already be a PrivilegeData or the copy fails.
                    Grant = new GrantData();
                    ((IGrantData)Grant).Privileges = value.Privileges;
                }
            }
        }

        [JsonProperty("deny")]
        [XmlElement("deny")]
        public DenyData Deny { get; set; }

        IDenyData IACEData.Deny
        {
            get
            {
                return Deny;
            }

            set
            {
                if (value == null)
                {
                    Deny = default;
                }
                else
                {
                    // Same copy as for grant; the deny part keeps its own array.
                    Deny = new DenyData();
                    ((IDenyData)Deny).Privileges = value.Privileges;
                }
            }
        }

        [JsonProperty("password")]
        [XmlElement("password")]
        public string Password { get; set; }

        [JsonProperty("expirationDate")]
        [XmlElement("expirationDate")]
        public string ExpirationDate { get; set; }

        [JsonProperty("invitationList")]
        [XmlElement("invitationList")]
        public InvitationList InvitationList { get; set; }

        IInvitationList IACEData.InvitationList
        {
            get
            {
                return InvitationList;
            }

            set
            {
                if (value == null)
                {
                    InvitationList = default;
                }
                else
                {
                    // Unlike the other parts, the email array itself is shared with the source,
                    // not copied.
                    InvitationList = new InvitationList
                    {
                        Emails = value.Emails
                    };
                }
            }
        }

        /// <summary>
        /// Typed as object, so the serializers impose no structure on its content.
        /// </summary>
        [JsonProperty("limited")]
        [XmlElement("limited")]
        public object limited { get; set; }
    }
}
