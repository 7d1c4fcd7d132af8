namespace Obroren.Storage.ServiceContainer;

using System.Collections.Generic;

using System.IO;

using HelperLibrary;

using Newtonsoft.Json;

/// <summary>The factory Header</summary>
[JsonObject]
public class StorageFactory
{
    /// <summary>Gets or sets the factory assembly name</summary>
    public string FactoryName { get; set; } = string.Empty;

    /// <summary>Gets or sets the factory step settings</summary>
    [JsonProperty(PropertyName = "Settings")]
    public Dictionary<string, object> Settings { get; set; } = new();
}

/// <summary>The url to storage options</summary>
[JsonObject(MemberSerialization.OptIn)]
public class StorageOptions
{
    /// <summary>
    /// These keep the values given at construction; Path and Storage fall back on them when set to
    /// null or with parts missing.
    /// </summary>
    private readonly string defaultPath, factoryName, defaultStorageDir, storageFeatures;
    private string path;
    private StorageFactory storageFactory;

    /// <summary>Initializes a new instance of the <see cref="StorageOptions"/> class.</summary>
    public StorageOptions()
    {
        this.defaultPath = string.Empty;
        this.factoryName = "Obroren.Storage.FileSystem.FileSystemStorageService";
        this.defaultStorageDir = "";
        // This gives the string "1,2,3,...,30,32,34,35,36" (Workspace and the cut-off property features).
        this.storageFeatures = string.Join(",", new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 32, 34, 35, 36 });
        // It is assigned to the field, so unlike a value passed through the Path setter it is not
        // lowercased.
        this.path = this.defaultPath;
        this.storageFactory = new StorageFactory
        {
            FactoryName = this.factoryName,
            Settings = new Dictionary<string, object>
            {
                { "directory", this.defaultStorageDir },
                { "features", this.storageFeatures }
            }
        };
    }

    /// <summary>Initializes a new instance of the <see cref="StorageOptions"/> class.</summary>
    /// <param name="path">The default path of the store.</param>
    /// <param name="factoryName">The factory name.</param>
    /// <param name="defaultStorageDir">The default storage directory.</param>
    /// <param name="storageFeatures">The features supported by this StorageProvider.</param>
    /// <param name="settings">The parameters.</param>
    public StorageOptions(string path, string factoryName, string defaultStorageDir, string storageFeatures, Dictionary<string, object> settings)
    {
        this.defaultPath = path;
        this.factoryName = factoryName;
        this.defaultStorageDir = defaultStorageDir;
        this.storageFeatures = storageFeatures;
        this.path = this.defaultPath;
        this.storageFactory = new StorageFactory
        {
            FactoryName = factoryName,
            Settings = new Dictionary<string, object>
            {
                { "directory", this.defaultStorageDir },
                { "features", this.storageFeatures }
            }
        };
        // Extra settings are applied after "directory" and "features", so a key with one of those
        // names passed here meets the default entry already present.
        foreach (var param in settings)
        {
            DictionaryOperations.AddOrUpdateDictionary(this.storageFactory.Settings, param.Key, param.Value);
        }
    }

    /// <summary>Gets or sets the store path in the underlying storage</summary>
    public string Path
    {
        get => this.path;
        // Null falls back to the default path, and every value is lowercased with the invariant
        // culture: "/Docs/" becomes "/docs/".
        set => this.path = (value ?? this.defaultPath).ToLowerInvariant();
    }

    /// <summary>Gets or sets the storage factory of the store</summary>
    [JsonProperty(PropertyName = "Storage")]
    public StorageFactory Storage
    {
        get => this.storageFactory;
        set
        {
            // A null factory becomes an empty one whose gaps are filled below; an existing
            // "directory" entry is kept.
            this.storageFactory = value ?? new StorageFactory();
            if (string.IsNullOrEmpty(this.storageFactory.FactoryName))
            {
                this.storageFactory.FactoryName = this.factoryName;
            }

            if (this.storageFactory.Settings == null)
            {
                this.storageFactory.Settings = new Dictionary<string, object>();
            }

            if (!this.storageFactory.Settings.ContainsKey("directory"))
            {
                this.storageFactory.Settings.Add("directory", this.defaultStorageDir);
            }

            // "features" is always reset to this instance's list, so features carried by the
            // assigned factory never survive this setter.
            DictionaryOperations.AddOrUpdateDictionary(this.storageFactory.Settings, "features", this.storageFeatures);
        }
    }

    /// <summary>Gets a default configuration file for a the repository root and name.</summary>
    /// <param name="repoRoot">The absolute path of the repository under a root of the host file system.</param>
    /// <param name="repoName">The name of the repository.</param>
    /// <returns>A valid StorageOptions.</returns>
    public static StorageOptions GetDefaultRepoConfiguration(DirectoryInfo repoRoot, string repoName)
    {
        // This uses the same feature list as the parameterless constructor, and the
        // repository is indexed and not public.
        StorageOptions options = new StorageOptions("/" + repoName + "/", "Obroren.Storage.FileSystem.FileSystemStorageService", "", string.Join(",", new[]
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
            11, 12, 13, 14, 15, 16, 17, 18, 19, 20,
            21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 32, 34, 35, 36
        }), new Dictionary<string, object>
        {
            { "index", "true" },
            { "public", "false" }
        });
        // Unlike the path built in GetStoreOptions, this has no trailing separator: "/srv/repos"
        // and "docs" give "/srv/repos/docs".
        string storagePath = StringOperations.SetEnding(repoRoot.FullName, System.IO.Path.DirectorySeparatorChar)
                             + repoName.Replace('/', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
        // Add throws on an existing key; the settings here hold only directory, features, index
        // and public, so the key is absent.
        options.Storage.Settings.Add("[DefaultStorePath]", storagePath);
        return options;
    }

    /// <summary>Gets the default resource repository configuration.</summary>
    /// <returns>A resource configuration with valid store options.</returns>
    public static StorageOptions GetResRepoConfiguration() =>
        new StorageOptions("/res/", "Obroren.Storage.FileSystem.FileSystemStorageService", "", string.Join(",", new[]
        {
            1, 3, 24, 28, 30
        }), new Dictionary<string, object>
        {
            { "index", "false" },
            { "public", "true" }
        });

    /// <summary>Gets the default root of schemas repository configuration.</summary>
    /// <returns>A  store options instance for the schema repository</returns>
    public static StorageOptions GetSchemaRepoConfiguration() =>
        new StorageOptions("/schemas/", "Obroren.Storage.FileSystem.FileSystemStorageService", "", string.Join(",", new[]
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
            11, 12, 13, 14, 15, 16, 17, 18, 19, 20,
            21, 22, 23, 24, 25, 26, 27, 28, 29, 30
        }), new Dictionary<string, object>
        {
            { "index", "false" }
        });

    /// <summary>Gets the default root of trash repository configuration.</summary>
    /// <returns>A  store options instance for the trash repository</returns>
    public static StorageOptions GetTrashRepoConfiguration() =>
        new StorageOptions("/trash/", "Obroren.Storage.FileSystem.FileSystemStorageService", "", string.Join(",", new[]
        {
            1, 3, 8, 9, 10, 17, 19, 21, 24, 26, 28, 30, 31
        }), new Dictionary<string, object>
        {
            { "index", "false" }
        });
}
