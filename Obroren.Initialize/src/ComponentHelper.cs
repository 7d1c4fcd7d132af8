/*
 * Fetches update metadata and component archives over HTTP, and reads the component version
 * recorded on disk. GetFileContentFromWebSiteAsync downloads raw bytes. Any failure becomes a
 * logged warning and an empty array, and GetTextFileContentFromWebSiteAsync decodes those bytes as
 * UTF-8, so a failed download reaches callers as an empty string. FetchReleaseInfoAsync and
 * GetLatestVersionNumberAsync resolve their paths against the given update base and treat empty
 * text as nothing available, returning null or a zero version respectively.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Obroren.Initialize
{
    internal static class ComponentHelper
    {
        public static async Task<ReleaseInfo?> FetchReleaseInfoAsync(ILogger logger, Uri updateBaseUri, int major, int minor)
        {
            //
            // Read the Release.xml (for the specified Application version)
            //
            var releaseXmlUri = new Uri(updateBaseUri, $"server/release-{major}.{minor}/info.xml");
            // The relative path is resolved against updateBaseUri, so major 3 and minor 2 give
            // server/release-3.2/info.xml under the base's last slash; a base without a trailing
            // slash has its final segment replaced.
            var releaseFileContentText = await GetTextFileContentFromWebSiteAsync(logger, releaseXmlUri);

            //
            // Cover for download errors (i.e. blank content)
            //
            if (string.IsNullOrEmpty(releaseFileContentText))
            {
                // Null makes the caller skip every component check for this run.
                return null;
            }

            //
            // Deserialize and return releaseInfo structure
            //
            return ReleaseInfo.Deserialize(releaseFileContentText);
        }

        public static async Task<Version> GetLatestVersionNumberAsync(ILogger logger, Uri UpdateBaseUri)
        {
            Version latestVersion;

            //
            // Read the latest.txt
            //
            var latestVersionTextUri = new Uri(UpdateBaseUri, "latest.txt");
            var latestVersionText = await GetTextFileContentFromWebSiteAsync(logger, latestVersionTextUri);

            //
            // Cover for parsing errors (i.e. blank file)
            //
            if (string.IsNullOrEmpty(latestVersionText))
            {
                // new Version() is 0.0, which a real application version exceeds, so the startup
                // banner then reports no updates.
                return new Version();
            }

            //
            // Parse and return
            //
            latestVersion = Version.Parse(latestVersionText);
            return latestVersion;
        }

        /// <summary>
        /// Returns the text of componentVersion.txt in localPath, as written after an install, or
        /// an empty string when the file is absent, which callers treat as not installed.
        /// </summary>
        public static async Task<string> GetLocalComponentVersionAsync(string componentName, string localPath)
        {
            var componentVersionFile = Path.Combine(localPath, "componentVersion.txt");
            if (File.Exists(componentVersionFile))
            {
                var componentVersion = await File.ReadAllTextAsync(componentVersionFile);
                return componentVersion;
            }
            return string.Empty;
        }

        public static async Task<string> GetTextFileContentFromWebSiteAsync(ILogger logger, Uri fileUri)
        {
            var content = await GetFileContentFromWebSiteAsync(logger, fileUri);
            // An empty byte array decodes to an empty string, which is how both text callers
            // detect a failed download.
            return Encoding.UTF8.GetString(content);
        }

        public static async Task<byte[]> GetFileContentFromWebSiteAsync(ILogger logger, Uri fileUri)
        {
            try
            {
                var client = new HttpClient();
                var content = await client.GetByteArrayAsync(fileUri);
                return content;
            }
            catch (Exception ex)
            {
                // Every exception, including HTTP status errors and unreachable hosts, is caught
                // here; the empty array returned below is the failure signal callers test with
                // Length == 0.
                logger.LogWarning("Problem occurred while accessing '{fileUri}'. {error}", fileUri, ex.Message);
                return Array.Empty<byte>();
            }
        }
    }
}
