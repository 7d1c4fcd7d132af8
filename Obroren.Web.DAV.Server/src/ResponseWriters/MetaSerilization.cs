/*
 * Writes a two-level metadata dictionary: each outer key becomes a named object, and each inner
 * entry becomes a string property holding the value's ToString. A null collection writes nothing,
 * and an empty inner dictionary still writes an empty object.
 */
using System.Collections.Generic;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class MetaSerilization
    {
        public static void Serialize (IWebWriter rw, Dictionary<string, Dictionary<string, object>> metaDataCollection)
        {
            if (metaDataCollection == null)
            {
                return;
            }
            foreach (var xmlnsColl in metaDataCollection.Keys)
            {
                rw.WriteStartObject(xmlnsColl, false);
                var collDic = metaDataCollection[xmlnsColl];
                foreach (var key in collDic.Keys)
                {
                    string value = collDic[key].ToString();

                    rw.WriteElementString(key, value);
                }
                rw.WriteEndObject();
            }

        }

    }
}
