/*
 * Implements the response writer interface as XML over an XmlWriter, in UTF-8 with tab
 * indentation. Elements with no namespace given go into DAV: under prefix D. Array start and end
 * calls do nothing, so array items come out as repeated sibling elements, and partOfArray is
 * ignored. Output goes either to an internal memory stream that ToString reads back, or to a
 * caller-supplied TextWriter.
 */
using Obroren.HelperLibrary;

using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public class XMLWebWriter : IWebWriter
    {
        private MemoryStream _memStream;
        private XmlWriter _xmlw;
        internal XMLWebWriter()
        {
            _memStream = new MemoryStream();
            var x = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                IndentChars = "\t"
            };
            _xmlw = XmlWriter.Create(_memStream, x);
        }
        internal XMLWebWriter(TextWriter textWriter)
        {
            var x = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                IndentChars = "\t"
            };

            _xmlw = XmlWriter.Create(textWriter, x);
        }
        /// <summary>
        /// The finalizer only clears the writer reference and does not dispose anything.
        /// </summary>
        ~XMLWebWriter()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                
                if (_memStream != null)
                {
                    _memStream.Flush();
                }

                if (_xmlw != null)
                {
                    _xmlw.Dispose();
                }
            }

            _xmlw = null;
        }

        /// <summary>
        /// The stream position is rewound after flushing, so the text is read from the start of the
        /// written XML.
        /// </summary>
        public override string ToString()
        {
            if (_memStream != null)
            {
                Flush();
                _memStream.Position = 0;
                return _memStream.MemoryStreamtoString();
            }

            return string.Empty;
        }

        /// <summary>
        /// A non-empty URI adds a stylesheet processing instruction after the declaration. For
        /// example "style.xsl" yields href='style.xsl' with type text/xsl.
        /// </summary>
        public void WriteStartDocument(string styleSheetUri)
        {
            _xmlw.WriteStartDocument();

            if (styleSheetUri.Length > 0)
            {
                _xmlw.WriteProcessingInstruction("xml-stylesheet", "type='text/xsl' href='" + styleSheetUri + "'");
            }
        }

        public void WriteEndDocument()
        {
            _xmlw.WriteEndDocument();
        }

        public void WriteString(string s)
        {
            _xmlw.WriteString(s);
        }

        public void WriteElementString(string elementName, string value)
        {
            WriteElementString(elementName, value, null);
        }

        /// <summary>
        /// An empty or null namespace falls back to DAV:, which keeps plain element names in the
        /// WebDAV namespace.
        /// </summary>
        public void WriteElementString(string elementName, string value, string ns)
        {
            if (string.IsNullOrEmpty(ns))
            {
                ns = "DAV:";
            }

            _xmlw.WriteElementString(elementName, ns, value);
        }

        /// <summary>
        /// Booleans are written as the text "true" or "false", unlike the JSON writer, which writes
        /// real booleans.
        /// </summary>
        public void WriteElementString(string elementName, bool value, string ns)
        {
            WriteElementString(elementName, (value) ? "true" : "false", ns);
        }

        public void WriteElementString(string elementName, bool value)
        {
            WriteElementString(elementName, (value) ? "true" : "false", null);
        }

        /// <summary>
        /// A null value produces an element with no content.
        /// </summary>
        public void WriteElementOnly(string elementName, string ns)
        {
            WriteElementString(elementName, null, ns);
        }

        public void WriteStartObject(string elementName, bool partOfArray)
        {
            WriteStartObject(elementName, partOfArray, null, null, false);
        }

        /// <summary>
        /// When no namespace is given, DAV: and prefix D replace any prefix passed in. With
        /// defineNameSpace, the prefix and an explicit xmlns attribute are written; for example
        /// "archive", "A" and "ARCHIVE:" give A:archive with xmlns:A. Otherwise XmlWriter resolves
        /// the prefix itself.
        /// </summary>
        public void WriteStartObject(string elementName, bool partOfArray, string prefix, string ns, bool defineNameSpace)
        {
            if (string.IsNullOrEmpty(ns))
            {
                ns = "DAV:";
                prefix = "D";
            }

            if (defineNameSpace)
            {
                _xmlw.WriteStartElement(prefix, elementName, ns);
                _xmlw.WriteAttributeString("xmlns", prefix, null, ns);
            }
            else
            {
                _xmlw.WriteStartElement(elementName, ns);
            }

        }

        public void WriteObjectWithValue(string elementName, bool partOfArray, string value)
        {
            WriteObjectWithValue(elementName, partOfArray, value, null, null, false);
        }

        /// <summary>
        /// Writes the start tag, the text and the end tag in one call, so no element is left open.
        /// </summary>
        public void WriteObjectWithValue(string elementName, bool partOfArray, string value, string prefix, string ns, bool defineNameSpace)
        {
            WriteStartObject(elementName, partOfArray, prefix, ns, defineNameSpace);
            WriteString(value);
            WriteEndObject();
        }

        public void WriteEndObject()
        {
            _xmlw.WriteEndElement();
        }

        /// <summary>
        /// XML has no array construct, so items written between these calls simply become repeated
        /// child elements of the current element.
        /// </summary>
        public void WriteStartArray(string elementName)
        {

        }

        public void WriteEndArray()
        {
        }

        /// <summary>
        /// The node is written straight into the same XmlWriter, so it must fit the current
        /// nesting.
        /// </summary>
        public void WriteXmlNode(XNode xmlNode)
        {
            xmlNode.WriteTo(_xmlw);
        }

        public void Flush()
        {
            _xmlw.Flush();
        }
    }
}
