namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// A settable array of email addresses.
/// </summary>
public interface IInvitationList
{
    string[] Emails { get; set; }
}
