/*
 * Describes where the application keeps its web root, data, index, config, logs, plug-ins, cache
 * and temp folders, either from built-in defaults or from the Obroren:AppSettings configuration
 * section. Create binds the section onto a default instance and turns relative paths into absolute
 * ones; CreateStartupDirectoryStructure then makes the folders. Folder creation errors are only
 * written to the console, so startup continues without the folder.
 */
using Obroren.Base;
using Microsoft.Extensions.Configuration;
using System.Text.Json.Serialization;
using System;
using System.IO;
namespace Obroren.SettingStore;
/// <summary>
/// Folder layout for the application. By default everything sits under &lt;base&gt;/wwwroot: data
/// in app_data/repos, and the rest in app_data/.obroren.
/// </summary>
public class StartupSettings : IStartupSettings
{

    public string? WebRoot { get; set; }
    public string? DataLocation { get; set; }
    public string? IndexLocation { get; set; }
    public string? ConfigLocation { get; set; }
    public string? LogsLocation { get; set; }
    public string? PlugInsLocation { get; set; }
    public string? CacheLocation { get; set; }
    public string? TempLocation { get; set; }

    public StartupSettings()
    {
        // AppContext.BaseDirectory is absolute, so every default here is already a full path.
        var baseDir = AppContext.BaseDirectory;
        WebRoot = Path.Combine(baseDir, "wwwroot");
        DataLocation = Path.Combine(baseDir, "wwwroot", "app_data", "repos");
        IndexLocation = Path.Combine(baseDir, "wwwroot", "app_data", ".obroren", "index");
        ConfigLocation = Path.Combine(baseDir, "wwwroot", "app_data", ".obroren", "config");
        LogsLocation = Path.Combine(baseDir, "wwwroot", "app_data", ".obroren", "logs");
        PlugInsLocation = Path.Combine(baseDir, "wwwroot", "app_data", ".obroren", "plugins");
        CacheLocation = Path.Combine(baseDir, "wwwroot", "app_data", ".obroren", "cache");
        TempLocation = Path.Combine(baseDir, "wwwroot", "app_data", ".obroren", "temp");
    }
    private IAuthorizationSettings _authorizationSettings;


    [JsonPropertyName("AuthorizationSettings")]
    public IAuthorizationSettings AuthorizationSettings
    {
        // Created on first access with the default admin names when nothing was bound or assigned.
        get { return _authorizationSettings ?? (_authorizationSettings = new AuthorizationSettings()); }
        set { _authorizationSettings = value; }
    }

    internal static void NormalizePaths(IStartupSettings startupSettings)
    {
        // Relative paths are resolved against the application base directory, not the current
        // working directory.
        string root = AppContext.BaseDirectory;
        startupSettings.WebRoot = NormalizePath(root, startupSettings.WebRoot);
        startupSettings.DataLocation = NormalizePath(root, startupSettings.DataLocation);
        startupSettings.CacheLocation = NormalizePath(root, startupSettings.CacheLocation);
        startupSettings.LogsLocation = NormalizePath(root, startupSettings.LogsLocation);
        startupSettings.PlugInsLocation = NormalizePath(root, startupSettings.PlugInsLocation);
        startupSettings.IndexLocation = NormalizePath(root, startupSettings.IndexLocation);
        startupSettings.ConfigLocation = NormalizePath(root, startupSettings.ConfigLocation);
        startupSettings.TempLocation = NormalizePath(root, startupSettings.TempLocation);
    }

    static string NormalizePath(string rootPath, string path)
    {
        if (!System.IO.Path.IsPathRooted(path))
        {
            // Example: base /srv/app/ and path data resolve to /srv/app/data; GetFullPath also
            // collapses segments such as .. in the result.
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(rootPath, path));
        }
        return path;
    }
    internal static void CreateStartupDirectoryStructure(IStartupSettings startupSettings)
    {
        CreateDirIfnotExists(startupSettings.WebRoot);
        CreateDirIfnotExists(startupSettings.DataLocation);
        CreateDirIfnotExists(startupSettings.LogsLocation);
        CreateDirIfnotExists(startupSettings.ConfigLocation);
        CreateDirIfnotExists(startupSettings.PlugInsLocation);
        CreateDirIfnotExists(startupSettings.TempLocation);
        CreateDirIfnotExists(startupSettings.CacheLocation);
        CreateDirIfnotExists(startupSettings.IndexLocation);

    }

    static void CreateDirIfnotExists(string dirPath)
    {
        try
        {
            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists.
            System.IO.Directory.CreateDirectory(dirPath);
        }
        catch (Exception x)
        {
            // The failure is written to the console and swallowed, so the caller is not told.
            System.Console.Out.WriteLine($"Exception occured while creating directory'{dirPath}': {x}");
        }
    }
    public static IStartupSettings Create(IConfiguration configuration)
    {
        IConfigurationSection? section = configuration.GetSection("Obroren")?.GetSection("AppSettings");
        if (section == null)
        {
            throw new Exception("Could not find Obroren.AppSet5ettings cannot be found in applications setting file.");
        }

        // Starting from a default instance means any key absent from the section keeps its default
        // folder.
        IStartupSettings startupSettings = new StartupSettings();

        // Bind sets only the properties whose keys are present in the section, matching names
        // case-insensitively.
        section.Bind(startupSettings);
        // Normalizing after binding matters: a bound relative path such as logs would otherwise be
        // used relative to the working directory.
        NormalizePaths(startupSettings);
        return startupSettings;
    }
}
