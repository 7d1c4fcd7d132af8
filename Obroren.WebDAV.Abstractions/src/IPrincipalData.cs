namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Names a principal by a single settable string.
/// </summary>
public interface IPrincipalData
{
    string PrincipalName { get; set; }
}
