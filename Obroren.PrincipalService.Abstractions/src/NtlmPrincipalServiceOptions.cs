namespace Obroren.PrincipalService.Abstractions;

public class NtlmPrincipalServiceOptions
{
    public NtlmPrincipalServiceOptions()
    {
        DomainName = string.Empty;
    }

    public string DomainName { get; set; }
    /// <summary>
    /// Init-only. When left unset, both authorities default to Domain (0).
    /// </summary>
    public RoleManagementAuthority RoleManagementAuthority { get; init; }
    public UserManagementAuthority UserManagementAuthority { get; init; }
    public string UserFilter { get; init; } = string.Empty;
    /// <summary>
    /// JSON file of the directory stand-in (stubs/DirectoryServices) that replaces the Windows
    /// directory where that cannot run; relative to the app base directory.
    /// </summary>
    public string StandInDirectoryFile { get; init; } = string.Empty;
}
