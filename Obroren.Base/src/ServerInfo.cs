/*
 * Holds mutable server settings, which default to empty strings and a localhost URL.
 */
namespace Obroren.Base;

public class ServerInfo
{
    public string ServerId { get; set; } = string.Empty;
    public string ServerName { get; set; } = string.Empty;

    public Uri ServerUrl { get; set; } = new Uri("http://localhost/");
    public bool AnonymousBrows { get; set; }
    public bool ShowQrCode { get; set; }
}
