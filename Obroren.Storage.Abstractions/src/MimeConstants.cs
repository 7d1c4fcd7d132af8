/*
 * MIME type strings written in upper case; MIME type names are case-insensitive.
 */
namespace Obroren.Storage.Abstractions;

public static class MimeConstants
{
    public const string ApplicationOctetStream = "APPLICATION/OCTET-STREAM";
    public const string TextPlain = "TEXT/PLAIN";
}
