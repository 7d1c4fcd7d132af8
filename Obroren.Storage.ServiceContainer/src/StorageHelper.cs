namespace Obroren.Storage.ServiceContainer;

using System.IO;

using System.Net;

using HelperLibrary;

using Newtonsoft.Json;

/// <summary>Helper functions to read and write stores and repositories</summary>
internal static class StorageHelper
{
    /// <summary>The function reads the storage options of a repository</summary>
    /// <param name="repoRoot">The directory of the repository root</param>
    /// <param name="storageName">The name of the storage</param>
    /// <returns>The storage options</returns>
    public static StorageOptions GetStoreOptions(DirectoryInfo repoRoot, string storageName)
    {
        // A missing store.json reads as "{}", so a repository without one gets the defaults of the
        // parameterless StorageOptions constructor.
        string repoFile = ReadStoreJsonFile(repoRoot, storageName);
        string root = "/" + storageName + "/";
        // A file holding only the JSON literal null deserializes to null, which is rejected below.
        StorageOptions? result = JsonConvert.DeserializeObject<StorageOptions>(repoFile);
        if (result == null)
        {
            throw new Common.ObrorenException(HttpStatusCode.ExpectationFailed, "Cannot parse storage options file for repo:'" + repoRoot.Name + "'.");
        }

        // Path is not read from the file, so it always comes from storageName, and the setter
        // lowercases it: "/Docs/" becomes "/docs/".
        result.Path = root;
        // A [DefaultStorePath] already in the file is kept; only a missing one is derived.
        if (!result.Storage.Settings.ContainsKey("[DefaultStorePath]"))
        {
            // This uses root, not the lowercased Path, so casing and the trailing separator are
            // kept: "/srv/repos" with "Docs" gives "/srv/repos/Docs/".
            string storagePath = StringOperations.SetEnding(repoRoot.FullName, Path.DirectorySeparatorChar)
                                 + root.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            result.Storage.Settings.Add("[DefaultStorePath]", storagePath);
        }

        return result;
    }

    /// <summary>The function writes the storage options of a repository</summary>
    /// <param name="repoRoot">The directory of the repository root</param>
    /// <param name="repoName">The name of the repository</param>
    /// <param name="storageOptions">The storage options</param>
    public static void WriteStoreOptions(DirectoryInfo repoRoot, string repoName, StorageOptions storageOptions)
    {
        // Only the Storage member is opted into JSON, so Path is never written.
        string repoFile = JsonConvert.SerializeObject(storageOptions);
        WrtiteStoreJsonFile(repoRoot, repoName, repoFile);
    }

    /// <summary>The funnction gets the json path for the repo root and name</summary>
    /// <param name="repoRoot">The repo root</param>
    /// <param name="repoName">The repo name</param>
    /// <returns>The json file path</returns>
    private static FileInfo GetStoreJsonPath(DirectoryInfo repoRoot, string repoName)
    {
        // Resolves to repoRoot/repoName/.obroren/store.json, and reading and writing both use it,
        // so they hit the same file.
        return new FileInfo(repoRoot.FullName + Path.DirectorySeparatorChar + repoName + Path.DirectorySeparatorChar + ".obroren" + Path.DirectorySeparatorChar + "store.json");
    }

    /// <summary>The function reads the repo store</summary>
    /// <param name="repoRoot">The root path</param>
    /// <param name="repoName">The repo name</param>
    /// <returns>The repo json contents</returns>
    private static string ReadStoreJsonFile(DirectoryInfo repoRoot, string repoName)
    {
        FileInfo jsonFile = GetStoreJsonPath(repoRoot, repoName);
        if (!jsonFile.Exists)
        {
            return "{}";
        }

        string repoText = File.ReadAllText(jsonFile.FullName);
        return repoText;
    }

    /// <summary>The function writes the repo store</summary>
    /// <param name="repoRoot">The root path</param>
    /// <param name="repoName">The repo name</param>
    /// <param name="jsonText">The repo json contents</param>
    private static void WrtiteStoreJsonFile(DirectoryInfo repoRoot, string repoName, string jsonText)
    {
        FileInfo jsonFile = GetStoreJsonPath(repoRoot, repoName);
        // DirectoryInfo.Create also makes missing parent folders, including the repository folder
        // itself.
        if (jsonFile.Directory != null && !jsonFile.Directory.Exists)
        {
            jsonFile.Directory.Create();
        }

        // Each write replaces the whole file.
        File.WriteAllText(jsonFile.FullName, jsonText);
    }
}
