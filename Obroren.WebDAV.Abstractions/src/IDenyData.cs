namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Privileges to deny, carried as an array of IPrivilegeData.
/// </summary>
public interface IDenyData
{
    IPrivilegeData[] Privileges { get;set; }
}
