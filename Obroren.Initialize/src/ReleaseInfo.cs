/*
 * Parses the release XML into a list of component entries. Deserialize treats the root element's
 * first child as the components container and maps each of its children to a ComponentInfo from
 * the type, subtype, name and version attributes. Missing attributes come back as empty strings.
 * When the root has no child, it returns null.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obroren.Initialize
{
    [Serializable]
    internal class ReleaseInfo
    {
        public List<ComponentInfo> Components { get; set; }

        public ReleaseInfo()
        {
            Components = new List<ComponentInfo>();
        }

        public static ReleaseInfo? Deserialize(string xml)
        {
            // Clearing XmlResolver stops the loader from fetching external DTDs or entities.
            XmlDocument xmlDoc = new XmlDocument()
            {
                XmlResolver = null
            };

            xmlDoc.LoadXml(xml);

            if (xmlDoc.DocumentElement?.FirstChild is XmlNode componentsNode)
            {
                var releaseInfo = new ReleaseInfo();
                // Each child must be an element, since the loop casts to XmlElement; a comment
                // node here makes the cast throw.
                foreach (XmlElement componentNode in componentsNode.ChildNodes)
                {
                    releaseInfo.Components.Add(new ComponentInfo
                    {
                        ComponentType = componentNode.GetAttribute("type"),
                        SubType = componentNode.GetAttribute("subtype"),
                        Name = componentNode.GetAttribute("name"),
                        Version = componentNode.GetAttribute("version")
                    });
                }
                return releaseInfo;
            }
            return null;
        }
    }
}
