/*
 * Wraps the parsed ACL body and turns raw request text into it, parsing JSON or XML according to
 * the accept type given. Both getters fall back to a fresh empty ACLRequestData when the field is
 * null. That fallback is not stored, so changes made to it are lost.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Obroren.HttpHandlers.ACLHandler
{
    public class ACLRequest : IACLRequest
    {
        private ACLRequestData _aclRequestData;

        public ACLRequest()
        {
            _aclRequestData = new ACLRequestData();
        }

        [JsonProperty("acl")]
        [XmlElement("acl")]
        public ACLRequestData ACLRequestData
        {
            get => _aclRequestData ?? new ACLRequestData();
            set => _aclRequestData = value;
        }

        IACLRequestData IACLRequest.ACLRequestData
        {
            get => _aclRequestData ?? new ACLRequestData();
            set
            {
                // A new object is built and the entries are copied by the ACLRequestData interface
                // setter; value itself must not be null, since its Aces is read.
                _aclRequestData = new ACLRequestData();
                ((IACLRequestData)_aclRequestData).Aces = value.Aces;
            }
        }

        public static ACLRequest Deserialize( EnumAcceptType acceptType, string rqString )
        {
            var aclRequest = new ACLRequest();

            if (acceptType == EnumAcceptType.JSON)
            {
                // JSON text is read straight as ACLRequestData, so its root object holds the "ace"
                // key with no "acl" wrapper. A null result, as from the text "null", keeps the
                // empty default.
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ACLRequestData>(rqString);
                if (result != null)
                {
                    aclRequest.ACLRequestData = result;
                }
            }
            else
            {
                var serializer = new XmlSerializer(typeof(ACLRequestData));

                var stringReader = new StringReader(rqString);

                // DTD processing is prohibited and no resolver is set, so no external entities are
                // fetched. Parse errors propagate to the caller.
                var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });

                var result = serializer.Deserialize(xmlReader);

                if (result != null)
                {
                    aclRequest.ACLRequestData = (ACLRequestData)result;
                }
            }

            return aclRequest;
        }
    }
}
