namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Privileges to grant, using the same IPrivilegeData array shape as IDenyData.
/// </summary>
public interface IGrantData
{
    IPrivilegeData[] Privileges { get; set; }
}
