/*
 * Slash-separated store paths are mapped onto a local folder tree rooted at the configured store
 * location, and per-entry property files are read and written there. The constructor makes sure
 * the root, users and roles folders exist, because later methods expect them. Each entry's
 * properties are files in a sibling folder named "{entry}.obroren". Writes create that folder on
 * demand, while reads return a caller-supplied default for a missing or blank file. WriteLogAsync
 * appends one JSON-style line per action to the user's log property.
 */
using System.Text;

using Obroren.HelperLibrary;
using Obroren.Types;

using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.PrincipalService.Internal;

public partial class PrincipalStoreIO
{
    /// <summary>
    /// Root folder of the whole store, set once in the constructor. Every path in this class is
    /// resolved under it.
    /// </summary>
    string _storeLocation;

    /// <summary>
    /// It is a file based layer that holds service model data, users, roles and their properties. <br/>
    /// The path of the root folder is obtained from the configured built-in principal service store location.<br/>
    /// Creates the subfolders 'users' and 'roles' under the root folder.
    /// </summary>
    /// <param name="config">Configuration parameter object</param>
    public PrincipalStoreIO(IOptions<PrincipalServiceConfiguration> config, ILogger logger)
    {
        _storeLocation = config.Value.BuiltInPrincipalServiceOptions.StoreLocation;
        logger.LogInformation("Built-In Principal service Store Location: {path}", _storeLocation);
        // Root, users and roles are created up front. AddRoleMember and the listing methods do not
        // create folders themselves and would fail if these were absent.
        CreateIfNotExists(_storeLocation);
        CreateIfNotExists(Path.Combine(_storeLocation, "users"));
        CreateIfNotExists(Path.Combine(_storeLocation, "roles"));
    }

    static void CreateIfNotExists(string path)
    {
        DirectoryInfo di = new DirectoryInfo(path);
        if (!di.Exists) di.Create();
    }

    /// <summary>
    /// The leading '/' is trimmed because Path.Combine returns the second argument alone when it is
    /// rooted. For example, "/users/ann" becomes {store}/users/ann, with the platform's separator
    /// character.
    /// </summary>
    string CombineFileSystemPath(EntryPath principalPath) =>
        Path.Combine(
            _storeLocation,
            principalPath.Value.TrimStart('/')
            .Replace('/', Path.DirectorySeparatorChar)
        );

    // Returns FileInfo object for the given entry path
    FileInfo GetFile(EntryPath principalPath) => new(CombineFileSystemPath(principalPath));


    FileInfo PropertyFileLocation(EntryPath principalPath, PropertyName propertyName)
    {
        // Non-meta names get a '.' prefix: "log" is stored as {store}/users/ann.obroren/.log,
        // while meta names are kept as they are. This keeps them out of "meta.*" lookups.
        var propertyFleNane = propertyName.IsMeta ? propertyName.ToString() : "." + (string)propertyName;
        return new FileInfo(Path.Combine(CombineFileSystemPath(principalPath) + ".obroren", propertyFleNane));
    }
    /// <summary>
    /// The property folder is a sibling of the entry, "{entry}.obroren", so deleting the entry
    /// alone leaves it in place.
    /// </summary>
    DirectoryInfo PropertyFileDirectory(EntryPath principalPath) => new(CombineFileSystemPath(principalPath) + ".obroren");
    /// <summary>
    /// Same mapping as CombineFileSystemPath, but for container paths; "/roles/admin" gives the
    /// folder {store}/roles/admin.
    /// </summary>
    DirectoryInfo GetDirectory(ContainerPath principalPath) =>
        new(Path.Combine(
            _storeLocation,
            principalPath.Value.TrimStart('/')
            .Replace('/', Path.DirectorySeparatorChar)
        ));
    async Task<string?> GetPropValueAsync(EntryPath principalPath, PropertyName propertyName, string? defaultValue)
    {
        try
        {
            var filePath = PropertyFileLocation(principalPath, propertyName);
            var fileExists = filePath.Exists;
            // A missing file and a file holding only whitespace both return defaultValue. So a
            // property written with null content by SetPropertyValueAsync reads back as absent.
            if (fileExists == false)
                return defaultValue;

            var content = await File.ReadAllTextAsync(filePath.FullName);
            if (string.IsNullOrWhiteSpace(content))
                return defaultValue;

            return content;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot read the property of :" + principalPath.Value + ":" + (string)propertyName + " \n" + e.Message, e);
        }
    }


    Task RemovePropertyAsync(EntryPath principalPath, PropertyName propertyName)
    {
        try
        {
            var filePath = PropertyFileLocation(principalPath, propertyName);
            var fileExists = filePath.Exists;
            // A property that is not there is ignored. The "{entry}.obroren" folder stays even
            // after its last file is removed.
            if (fileExists == true)
                filePath.Delete();
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot remove the property file :" + principalPath.Value + ":" + (string)propertyName + " \n" + e.Message, e);
        }
    }

    public async Task SetPropertyValueAsync(EntryPath principalPath, PropertyName propertyName, string? content)
    {
        try
        {
            var dirInfo = PropertyFileDirectory(principalPath);
            // The folder is created first because File.WriteAllTextAsync does not create
            // directories. The write replaces any earlier content, and null content is stored as
            // an empty file.
            if (!dirInfo.Exists)
                dirInfo.Create();
            await File.WriteAllTextAsync(PropertyFileLocation(principalPath, propertyName).FullName, content ?? "");
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot write the property for :" + principalPath.Value + ":" + (string)propertyName + " \n" + e.Message, e);
        }

    }
    public async Task AppendPropertyValueAsync(EntryPath principalPath, PropertyName propertyName, IEnumerable<string> contentLines)
    {
        try
        {
            var dirInfo = PropertyFileDirectory(principalPath);
            if (!dirInfo.Exists)
                dirInfo.Create();
            // AppendAllLinesAsync creates the file if needed and ends each line with a line break,
            // so each call adds whole lines after the existing ones.
            await File.AppendAllLinesAsync(PropertyFileLocation(principalPath, propertyName).FullName, contentLines);
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot write the property for :" + principalPath.Value + ":" + (string)propertyName + " \n" + e.Message, e);
        }

    }
    Task CreateFileAsync(EntryPath principalPath)
    {
        try
        {
            // Writing null leaves an empty file and truncates whatever was at that path.
            File.WriteAllText(GetFile(principalPath).FullName, null);
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot create file :" + principalPath.ToString() + " \n" + e.Message, e);
        }
    }

    Task<bool> IsEntryExistsAsync(EntryPath principalPath)
    {
        try
        {
            return Task.FromResult(GetFile(principalPath).Exists);
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot check the existing state :" + principalPath.ToString() + " \n" + e.Message, e);
        }
    }

    public Task WriteLogAsync(UserId userName, string actionType, DateTime actionDate, string actionBy, object value)
    {
        // Each call appends one line of the form {"action":…,"date":…,"by":…,"value":…}. The
        // values pass through Jsonize. The date is actionDate as given, in a fixed 24-hour format
        // with no time zone conversion.
        var logText = DicToString(new Dictionary<string, string>
        {
            ["action"] = actionType.ToString().Jsonize(),
            ["date"] = actionDate.ToString("yyyy-MM-dd HH:mm:ss").Jsonize(),
            ["by"] = actionBy.Jsonize(),
            ["value"] = value.Jsonize(),
        });
        var parentFolder = new ContainerPath("/users/");
        var userNameFull = parentFolder.AppendEntryName((string)userName);
        return AppendPropertyValueAsync(userNameFull, _propertyNameLog, logText);
    }

    private static IEnumerable<string> DicToString(Dictionary<string, string> logEntry)
    {
        try
        {
            // Keys are quoted here, but values are appended exactly as already formatted, with a
            // comma before every pair after the first. The two entries a→1 and b→2 give
            // {"a":1,"b":2}.
            StringBuilder sb = new("{");
            var index = 0;
            foreach (var logKey in logEntry)
            {
                if (index > 0) sb.Append(",");
                index += 1;
                sb.Append($"\"{logKey.Key}\":{logKey.Value}");
            }
            sb.Append("}");
            return new[] { sb.ToString() };
        }
        catch (Exception)
        {
            // On any failure the result is empty, so AppendPropertyValueAsync adds no lines
            // instead of throwing.
            return new List<string>();
        }
    }

    /// <summary>
    /// Shared name of the property that WriteLogAsync appends to for every user.
    /// </summary>
    static readonly PropertyName _propertyNameLog = new PropertyName("log");
}
