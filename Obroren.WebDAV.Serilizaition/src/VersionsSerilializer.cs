/*
 * Writes a version history as an array of response elements, one per version, in the order of the
 * sorted list's keys. Each response carries an href that addresses the version through a version
 * query, the version's properties, a successor-set and a 200 OK status inside its propstat.
 */
using Obroren.HelperLibrary;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.ResponseWriters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    public static class VersionsSerilializer
    {
        public static async Task SerializeVersionsAsync(IWebWriter ww, string virtualDirectory, IDavEntryPath entryPath, SortedList<string, IDavVersionInfo> versions)
        {
          await ww.WriteStartArrayAsync("response");
            foreach (var version in versions.Values)
            {
                await SerializeVersionAsync(ww, virtualDirectory, entryPath, version);
            }
            await ww.WriteEndArrayAsync();
        }

        private static async Task SerializeVersionAsync(IWebWriter ww, string virtualDirectory, IDavEntryPath entryPath, IDavVersionInfo version)
        {
            await ww.WriteStartObjectAsync("response", true);
            // Path and label are concatenated directly, e.g. '/dav', '/a.txt' and label '1.2' give
            // '/dav/a.txt?version=1.2'.
            await ww.WriteElementStringAsync("href", virtualDirectory + entryPath.Value + "?version=" + version.VersionLabel);
            await ww.WriteStartObjectAsync("propstat", false);
            await ww.WriteStartObjectAsync("prop", false);

            await ww.WriteElementStringAsync("version-name", version.VersionLabel);
            await ww.WriteElementStringAsync("creator-displayname", version.CreatorDisplayName);
            await ww.WriteElementStringAsync("comment", version.Comment);
            await ww.WriteElementStringAsync("getlastmodified", StringOperations.DateToString(version.LastModified));
            await ww.WriteElementStringAsync("getcontentlength", version.ContentLength.ToString(CultureInfo.InvariantCulture));

            await ww.WriteStartObjectAsync("successor-set", false);
            // A version with a successor label links to it by the same href form; one without a
            // successor label gets a checkedin element with a null value instead.
            if (version.SuccessorVersionLabel != null)
            {
                await ww.WriteElementStringAsync("href", virtualDirectory + entryPath.Value + "?version=" + version.SuccessorVersionLabel);
            }
            else
            {
                await ww.WriteElementStringAsync("checkedin", null);
            }

            await ww.WriteEndObjectAsync();
            await ww.WriteEndObjectAsync();

            // The status is written after prop closes, so it sits beside prop inside propstat.
            await ww.WriteElementStringAsync("status", "HTTP/1.1 200 OK");
            await ww.WriteEndObjectAsync();
            await ww.WriteEndObjectAsync();
        }
    }
}
