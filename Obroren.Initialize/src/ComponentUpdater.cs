/*
 * Brings installed components in line with the release manifest for the running application's
 * major.minor version. UpdateComponentsAsync first reads the latest published version for the
 * startup banner. It then fetches the release info and routes each component by type. UI and
 * plug-in components are compared with their recorded version and replaced, with the old folder
 * zipped as a backup, while data repos are installed only when their folder is missing. All remote
 * paths resolve against the shared static UpdateBaseUri, which must hold the configured value
 * before this runs.
 */
using Obroren.Base;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Obroren.Initialize;

public static class ComponentUpdater
{
    // Set by the start from the setting Obroren:UpdateBaseUri.
    public static Uri UpdateBaseUri = new("https://www.updates.example/app/");

    /// <summary>
    /// Components are processed one after another; a failed download for one component is logged
    /// and the loop continues with the next.
    /// </summary>
    public static async Task UpdateComponentsAsync(ILogger logger, Version appVersion, IStartupSettings startupSettings)
    {
        //
        // Verify the latest version available in the repository
        //
        var latestVersion = await ComponentHelper.GetLatestVersionNumberAsync(logger, UpdateBaseUri);

        //
        // Display Information
        //
        DisplayStartupInfo(logger, startupSettings, appVersion, latestVersion);

        //
        // Get release info for this version
        //
        var releaseInfo = await ComponentHelper.FetchReleaseInfoAsync(logger, UpdateBaseUri, appVersion.Major, appVersion.Minor);
        if (releaseInfo != null)
        {
            //
            // Iterate through the components and compare versions
            // Download updated components from the repository
            //
            foreach (var componentInfo in releaseInfo.Components)
            {
                // Matching ignores case; any other type, including an empty one from a missing
                // attribute, falls through and is skipped.
                switch (componentInfo.ComponentType.ToLowerInvariant())
                {
                    case "ui":
                        logger.LogInformation("Checking :UI");
                        // The UI always installs into WebRoot/UI, whatever the entry's subtype or
                        // name.
                        await UpdateComponentAsync(logger, componentInfo, Path.Combine(startupSettings.WebRoot, "UI"));
                        break;

                    case "plugin":
                        logger.LogInformation($"Checking :{componentInfo.ComponentType}/{componentInfo.SubType}/{componentInfo.Name}");
                        // For example, subtype auth and name ldap install into
                        // PlugInsLocation/auth/ldap.
                        await UpdateComponentAsync(logger, componentInfo, Path.Combine(startupSettings.PlugInsLocation, componentInfo.SubType, componentInfo.Name));
                        break;

                    case "repo":
                        logger.LogInformation($"{"Checking :" + componentInfo.ComponentType + "/" + componentInfo.Name}");
                        await InstallRepo(logger, componentInfo, Path.Combine(startupSettings.DataLocation, componentInfo.Name));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Installs a repo only once: an existing folder is kept whatever its version, and no
    /// componentVersion.txt is written, so manifest version changes do not reach it.
    /// </summary>
    private static async Task InstallRepo(ILogger logger, ComponentInfo componentInfo, string localPath)
    {
        // Repo Files
        if (Directory.Exists(localPath))
        {
            // Repo exists
            logger.LogInformation("{status}", "already exists");
            return;
        }

        // Repo archives are fetched from repo/<name>/<version>.zip relative to the update base.
        var repoUri = new Uri(UpdateBaseUri, $"repo/{componentInfo.Name}/{componentInfo.Version}.zip");
        var componentZip = await ComponentHelper.GetFileContentFromWebSiteAsync(logger, repoUri);
        if (componentZip.Length == 0)
        {
            logger.LogError("{error}", "download Failed from " + repoUri.ToString());
            return;
        }

        // The bytes are staged in a fresh temp file so ZipFile can extract from a path.
        var localZipFile = Path.GetTempFileName();
        // Replace current component with the downloaded one.
        File.WriteAllBytes(localZipFile, componentZip);

        // localPath was checked to be absent above, so extraction creates it.
        ZipFile.ExtractToDirectory(localZipFile, localPath);
        logger.LogWarning("{status}", "installed");
    }

    private static async Task UpdateComponentAsync(ILogger logger, ComponentInfo componentInfo, string localPath)
    {
        var localComponentVersion = await ComponentHelper.GetLocalComponentVersionAsync(componentInfo.Name, localPath);
        // The comparison is an exact, case-insensitive string match, so 1.2.0 against 1.2 counts
        // as different and triggers a download.
        if (!string.IsNullOrEmpty(localComponentVersion) && localComponentVersion.Equals(componentInfo.Version, StringComparison.OrdinalIgnoreCase))
        {
            //
            // Up to Date
            //
            logger.LogInformation("{status}", "latest");
            return;
        }

        // Joins type, subtype and name, adding a slash only before non-empty parts: type plugin,
        // empty subtype and name x give plugin/x, and the version then makes
        // plugin/x/<version>.zip.
        var componentAbsolutePath = componentInfo.ComponentType + (componentInfo.SubType.Length > 0 ? "/" : string.Empty) + componentInfo.SubType + (componentInfo.Name.Length > 0 ? "/" : string.Empty) + componentInfo.Name;
        var componentUri = new Uri(UpdateBaseUri, componentAbsolutePath + "/" + componentInfo.Version + ".zip");
        var componentZipContent = await ComponentHelper.GetFileContentFromWebSiteAsync(logger, componentUri);
        if (componentZipContent.Length == 0)
        {
            logger.LogError("{error}", "Download failed from " + componentUri.ToString());
            return;
        }

        var localZipPath = Path.GetTempFileName();
        // Replace current component with the downloaded one.
        File.WriteAllBytes(localZipPath, componentZipContent);

        // The backup sits beside the folder, named after the outgoing version, or after a random
        // GUID when no version marker existed, so unmarked backups get distinct names.
        if (Directory.Exists(localPath))
        {
            //
            // Before destroying current installation backup it.
            //
            var backupZip = localPath + "." + (string.IsNullOrEmpty(localComponentVersion) ? Guid.NewGuid().ToString() : localComponentVersion) + ".backup.zip";
            ZipFile.CreateFromDirectory(localPath, backupZip);

            //
            // Clear the folder
            //
            Directory.Delete(localPath, true);
        }

        // Now install
        ZipFile.ExtractToDirectory(localZipPath, localPath);
        // The marker is written only after extraction finishes, so an install interrupted after
        // the old folder was deleted has no marker and is downloaded again at the next start.
        await File.WriteAllTextAsync(Path.Combine(localPath, "componentVersion.txt"), componentInfo.Version);
        logger.LogWarning("{status}", "updated");
    }

    private static void DisplayStartupInfo(ILogger logger, IStartupSettings startupSettings, Version version, Version latestVersion)
    {
        // Version compares major, minor, build and revision, so 3.2.1 counts as newer than 3.2.
        var UpdateStatus = latestVersion > version ? $"Updates Available ({latestVersion})" : "No Updates";
        logger.LogInformation("Application Version   : {versionNumber} {UpdateStatus}", version.ToString(), UpdateStatus);
        logger.LogInformation("Web Root Location     : {WebRoot}", startupSettings.WebRoot);
        logger.LogInformation("Data Location         : {DataLocation}", startupSettings.DataLocation);
        logger.LogInformation("Index Location        : {IndexLication}", startupSettings.IndexLocation);
        logger.LogInformation("Config Location       : {ConfigLocation}", startupSettings.ConfigLocation);
        logger.LogInformation("Logs Location         : {LogsLocation}", startupSettings.LogsLocation);
        logger.LogInformation("PlugIns Location      : {PlugInsLocation}", startupSettings.PlugInsLocation);
        logger.LogInformation("Cache Location        : {CacheLocation}", startupSettings.CacheLocation);
        logger.LogInformation("Temp Location         : {TempLocation}", startupSettings.TempLocation);
    }
}
