/*
 * Contract for the raw ACE payload of an ACL request, grouping principal, grant, deny, password,
 * expiry and invitation parts.
 */
namespace Obroren.WebDAV.Abstractions;

public interface IACEData
{
    IDenyData Deny { get; set; }
    string? ExpirationDate { get; set; }
    IGrantData Grant { get; set; }
    IInvitationList InvitationList { get; set; }
    object? limited { get; set; }
    string Password { get; set; }
    IPrincipalData Principal { get; set; }
}
