/*
 * Holds the built-in store settings. StoreLocation is turned into an absolute directory path on
 * every set, and once in the constructor, so a read never returns a relative or empty path.
 * AdminPasswordResetCode reads as an empty string while unset or set to null.
 */
namespace Obroren.PrincipalService.Abstractions;

public class BuiltInPrincipalServiceOptions
{
    private string _storeLocation = string.Empty;
    private string? _adminPasswordResetCode;

    public BuiltInPrincipalServiceOptions()
    {
        SetStoreLocation(string.Empty);
    }

    public string StoreLocation
    {
        get => _storeLocation;
        set => SetStoreLocation(value);
    }

    /// <summary>
    /// Relative values resolve under the app base directory, with '/' turned into the platform
    /// separator. Null or empty falls back to wwwroot/app_data/.obroren/principalstore.
    /// </summary>
    private void SetStoreLocation(string? value)
    {
        var executableLocation = AppContext.BaseDirectory;
        if (!string.IsNullOrEmpty(value))
        {
            // Path.Combine returns value unchanged when it is rooted, so an absolute setting
            // ignores the base directory; FullName also collapses '..' segments, so "../store"
            // becomes the base directory's parent plus store.
            var directoryInfo = new DirectoryInfo(Path.Combine(executableLocation, (value ?? string.Empty).Replace('/', Path.DirectorySeparatorChar)));
            _storeLocation = directoryInfo.FullName;
        }
        else
        {
            _storeLocation = Path.Combine(executableLocation, "wwwroot", "app_data", ".obroren", "principalstore");
        }
    }

    public string AdminPasswordResetCode
    {
        get => _adminPasswordResetCode ??= string.Empty;
        set => _adminPasswordResetCode = value;
    }
}
