/*
 * Hides the response format behind a single writer. Callers open and close documents, objects and
 * arrays in pairs, and write named values with an optional namespace prefix and namespace
 * declaration. partOfArray marks an object or value as an array item. PropPatchRequest passes its
 * writer on to PropStatSerilization, and the interface extends IDisposable.
 */
using System;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obroren.Common;
using Obroren.Base;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public interface IWebWriter : IDisposable
    {
        void WriteStartDocument(string stylesheetUri);
        void WriteEndDocument();
        void WriteStartObject(string elementName, bool partOfArray, string prefix, string ns, bool defineNameSpace);
        void WriteStartObject(string elementName, bool partOfArray);
        void WriteEndObject();
        void WriteObjectWithValue(string elementName, bool partOfArray, string value, string prefix, string ns, bool defineNameSpace);
        void WriteObjectWithValue(string elementName, bool partOfArray, string value);
        void WriteString(string value);
        void WriteElementString(string elementName, string value, string ns);
        void WriteElementString(string elementName, string value);
        void WriteElementString(string elementName, bool value, string ns);
        void WriteElementString(string elementName, bool value);
        void WriteStartArray(string elementName);
        void WriteEndArray();
        void WriteXmlNode(XNode xNode);
        string ToString();
        void Flush();
    }
}
