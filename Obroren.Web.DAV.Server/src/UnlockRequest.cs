/*
 * Reads an UNLOCK body, in JSON or XML, into UnlockRequestData and offers the lock token both raw
 * and stripped by LockRequest.ParseOpaqueLockToken. Deserialize replaces the data object rather
 * than merging into it, and the properties read that object on every access.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Obroren.Web.DAV.Server
{
    public class UnlockRequest
    {
        #region Public Fields

        public UnlockRequestData unlockRequestData;

        #endregion Public Fields

        #region Public Constructors

        public UnlockRequest()
        {
            this.unlockRequestData = new UnlockRequestData();
        }

        #endregion Public Constructors

        #region Properties

        public string ParsedLockToken
        {
            get
            {
                // A token of "<opaquelocktoken:abc>" gives "abc", and a missing token gives an
                // empty string.
                return LockRequest.ParseOpaqueLockToken(this.unlockRequestData.LockToken);
            }
        }

        public string LockToken
        {
            get
            {
                return this.unlockRequestData.LockToken;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// JSON goes through Json.NET, and every other accept type goes through XmlSerializer with
        /// an unlock root in the DAV: namespace. Parse errors propagate to the caller.
        /// </summary>
        public void Deserialize(EnumAcceptType acceptType, string rqString)
        {
            if (acceptType == EnumAcceptType.JSON)
            {
                this.unlockRequestData = JsonConvert.DeserializeObject<UnlockRequestData>(rqString);
            }
            else
            {
                var serializer = new XmlSerializer(typeof(UnlockRequestData));
                using (var stringReader = new StringReader(rqString))
                {
                    this.unlockRequestData = (UnlockRequestData)serializer.Deserialize(stringReader);
                }
            }
        }

        #endregion Public Methods
    }

    [XmlRoot(ElementName = "unlock", Namespace = "DAV:", IsNullable = false)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class UnlockRequestData
    {
        /// <summary>
        /// In XML, both an href element and a lock-token element set this same value, and the later
        /// one in the document wins. In JSON, only the lock-token property is read.
        /// </summary>
        [XmlElement(ElementName = "href")]
        [JsonProperty("lock-token")]
        public string LockToken { get; set; }

        /// <summary>The XML lock-token element, read into LockToken.</summary>
        [XmlElement(ElementName = "lock-token")]
        [JsonIgnore]
        public string LockTokenElement { get => LockToken; set => LockToken = value; }
    }
}
