/*
 * Implements the response writer interface as JSON over a Newtonsoft JsonTextWriter with indented
 * output. Element names become property names, and the partOfArray flag suppresses the name so the
 * object or value becomes an array item. Prefix, namespace and stylesheet arguments are accepted
 * but ignored. Output goes either to an internal memory stream, which ToString reads back, or to a
 * caller-supplied TextWriter. Callers must pair each start call with its end call, because the
 * JSON writer enforces nesting.
 */
using Obroren.HelperLibrary;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    internal class JSONWebWriter : IWebWriter
    {
        /// <summary>
        /// Only the parameterless constructor sets this. With the TextWriter constructor it stays
        /// null and ToString returns an empty string.
        /// </summary>
        private MemoryStream _memStream;
        private TextWriter? _sw;
        private JsonTextWriter? _jw;
        internal JSONWebWriter()
        {
            _memStream = new MemoryStream();
            StreamWriter sw = new StreamWriter(_memStream, Encoding.UTF8);
            _jw = new JsonTextWriter(sw);
            _jw.Formatting = Formatting.Indented;
        }
        internal JSONWebWriter(TextWriter textWriter)
        {
            _jw = new JsonTextWriter(textWriter);
            _jw.Formatting = Formatting.Indented;
        }
        /// <summary>
        /// The finalizer passes false, so it only drops the writer reference and touches no other
        /// managed object.
        /// </summary>
        ~JSONWebWriter()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The JSON writer is closed only on an explicit Dispose. Every path clears the reference,
        /// so later write calls on this instance fail.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_jw != null)
                {
                    _jw.Close();
                }

                _sw?.Flush();

                _memStream?.Flush();
            }

            _jw = null;
        }

        /// <summary>
        /// Flushing first pushes pending JSON through the StreamWriter into the memory stream
        /// before it is converted to text.
        /// </summary>
        public override string ToString()
        {
            if (_memStream != null)
            {
                Flush();
                return _memStream.MemoryStreamtoString();
            }

            return "";
        }

        /// <summary>
        /// The stylesheet URI has no JSON equivalent. The document is just an unnamed root object.
        /// </summary>
        public void WriteStartDocument(string stylesheetUri)
        {
            _jw.WriteStartObject();
        }

        public void WriteEndDocument()
        {
            _jw.WriteEndObject();
        }

        public void WriteStartObject(string elementName, bool partOfArray, string prefix, string ns, bool defineNameSpace)
        {
            WriteStartObject(elementName, partOfArray);
        }

        /// <summary>
        /// Inside an array, WriteStartObject("response", true) writes only "{", because array items
        /// carry no property name.
        /// </summary>
        public void WriteStartObject(string elementName, bool partOfArray)
        {
            if (!partOfArray)
            {
                _jw.WritePropertyName(elementName);
            }

            _jw.WriteStartObject();
        }

        public void WriteEndObject()
        {
            _jw.WriteEndObject();
        }

        public void WriteObjectWithValue(string elementName, bool partOfArray, string value, string prefix, string ns, bool defineNameSpace)
        {
            WriteObjectWithValue(elementName, partOfArray, value);
        }

        /// <summary>
        /// The same naming rule as WriteStartObject applies, but it writes a scalar string.
        /// </summary>
        public void WriteObjectWithValue(string elementName, bool partOfArray, string value)
        {
            if (!partOfArray)
            {
                _jw.WritePropertyName(elementName);
            }

            _jw.WriteValue(value);
        }

        public void WriteElementString(string elementName, string value, string ns)
        {
            WriteElementString(elementName, value);
        }

        /// <summary>
        /// A null value is written as an empty string, so the property always holds a string.
        /// </summary>
        public void WriteElementString(string elementName, string value)
        {
            _jw.WritePropertyName(elementName);
            if (value == null)
            {
                _jw.WriteValue(string.Empty);
                return;
            }
            _jw.WriteValue(value);
        }

        public void WriteElementString(string elementName, bool value, string ns)
        {
            WriteElementString(elementName, value);
        }

        /// <summary>
        /// The value is a real JSON boolean, not the text "true".
        /// </summary>
        public void WriteElementString(string elementName, bool value)
        {
            _jw.WritePropertyName(elementName);
            _jw.WriteValue(value);
        }

        /// <summary>
        /// This writes a bare value with no property name, so it is only valid as an array item or
        /// right after a property name.
        /// </summary>
        public void WriteString(string s)
        {
            _jw.WriteValue(s);
        }

        /// <summary>
        /// Arrays are always named. Items added with partOfArray set to true go inside until
        /// WriteEndArray.
        /// </summary>
        public void WriteStartArray(string elementName)
        {
            _jw.WritePropertyName(elementName);
            _jw.WriteStartArray();
        }

        public void WriteEndArray()
        {
            _jw.WriteEndArray();
        }

        /// <summary>
        /// The XML node is converted to JSON text and inserted raw, so its element names become
        /// keys in the output.
        /// </summary>
        public void WriteXmlNode(XNode xmlNode)
        {
            XmlNodeConverter xmlNodeConverter = new XmlNodeConverter();
            var data = JsonConvert.SerializeXNode(xmlNode, Formatting.Indented);
            _jw.WriteRawValue(data);
        }

        public void Flush()
        {
            _jw.Flush();
        }

    }
}
