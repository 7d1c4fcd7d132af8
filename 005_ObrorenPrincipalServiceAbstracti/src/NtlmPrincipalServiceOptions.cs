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
}
