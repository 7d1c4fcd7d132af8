/*
 * Parses XML text with LINQ to XML. It either strips namespaces so elements can be found by plain
 * names, or copies the root's child elements into a settings dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Xml.Linq;

using Obroren.Types;

namespace Obroren
{
  public class XmlHelper
  {
    #region Public methods

    public static XDocument RemoveXmlns(string xml)
    {
      XDocument doc = XDocument.Parse(xml);
      if (doc.Root == null)
        return doc;

      // Namespace declarations are removed first, then each element is renamed to its local name.
      // Attributes in other namespaces keep them.
      doc.Root.DescendantsAndSelf().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();

      foreach (var elem in doc.Descendants())
      {
        elem.Name = elem.Name.LocalName;
      }

      return doc;
    }

    /// <summary>
    /// Changes the given document in place and returns that same instance.
    /// </summary>
    public static XDocument RemoveXmlns(XDocument xDoc)
    {
      if (xDoc.Root == null)
        return xDoc;

      xDoc.Root.DescendantsAndSelf().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();

      foreach (var elem in xDoc.Descendants())
      {
        elem.Name = elem.Name.LocalName;
      }

      return xDoc;
    }

    public static void LoadSettings(string settingsXml, Dictionary<string, object> settings)
    {
      XDocument xdoc = XDocument.Parse(settingsXml);

      if (xdoc.Root == null)
        return;

      foreach (XElement element in xdoc.Root.Elements())
      {
        // A later element with the same name overwrites an earlier one. Values are stored as
        // strings even though the dictionary holds objects.
        if (settings.ContainsKey(element.Name.LocalName))
          settings[element.Name.LocalName] = element.Value;
        else
          settings.Add(element.Name.LocalName, element.Value);
      }
    }

    #endregion
  }
}
