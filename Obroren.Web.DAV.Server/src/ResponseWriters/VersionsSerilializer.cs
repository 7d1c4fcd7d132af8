/*
 * Writes the version history of one entry as a "response" array, with one item per version in the
 * key order of the sorted list. Each item has an href that selects the version by query string, a
 * prop with name, creator, comment, modification time, length and a successor-set, and a 200
 * status placed after prop inside propstat.
 */
using Obroren.Common;
using Obroren.HelperLibrary;

using System.Collections.Generic;
using System.Globalization;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class VersionsSerilializer
    {
        public static void SerializeVersions(IWebWriter ww, EntryPath entryPath, SortedList<VersionNumber, IVersionInfo> versions)
        {
            ww.WriteStartArray("response");

            foreach (var version in versions.Values)
            {
                SerializeVersion(ww, entryPath, version);
            }

            ww.WriteEndArray();
        }

        private static void SerializeVersion(IWebWriter ww, EntryPath entryPath, IVersionInfo version)
        {
            ww.WriteStartObject("response", true);
            // The href is the entry path followed by "?version=" and the version number's string
            // form, so each version is addressed by query string.
            ww.WriteElementString("href", entryPath.Value + "?version=" + version.VersionNumber.ToString());
            ww.WriteStartObject("propstat", false);
            ww.WriteStartObject("prop", false);

            ww.WriteElementString("version-name", version.VersionNumber.ToString());
            ww.WriteElementString("creator-displayname", version.CreatorDisplayName);
            ww.WriteElementString("comment", version.Comment);

            ww.WriteElementString("getlastmodified", version.LastModified.DateToString());
            ww.WriteElementString("getcontentlength", version.ContentLength.ToString(CultureInfo.InvariantCulture));

            ww.WriteStartObject("successor-set", false);

            // A version with a successor links to it. The newest version writes a checkedin
            // element with a null value instead, which becomes an empty string in JSON and an
            // element without content in XML.
            if (version.SuccessorVersionNumber.HasValue)
            {
                ww.WriteElementString("href", entryPath.Value + "?version=" + version.SuccessorVersionNumber.ToString());
            }
            else
            {
                ww.WriteElementString("checkedin", null);
            }
            ww.WriteEndObject();



            // This closes prop, so status becomes a sibling of prop inside propstat.
            ww.WriteEndObject();
            ww.WriteElementString("status", "HTTP/1.1 200 OK");
            ww.WriteEndObject();
            ww.WriteEndObject();
        }
    }
}
