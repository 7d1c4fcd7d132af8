/*
 * Shared constants: depth, content and accept kinds, existence results, HTTP method names and the
 * '/' separator used by the path code.
 */
namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Numeric values are explicit, so each member keeps its number if members are reordered.
/// </summary>
public enum DepthType
{
    ResourceOnly = 0,
    ResourceChildren = 1,
    Infinity = 2,
    ResourceChildrenNoRoot = 3,
    InfinityNoRoot=4
}

public static class HttpVerbs
{
    public const string Options = "OPTIONS";
    public const string Get = "GET";
    public const string Post = "POST";
    public const string PropFind = "PROPFIND";
    public const string Head = "HEAD";
    public const string PropPatch = "PROPPATCH";
    public const string Patch = "PATCH";
    public const string MkCol = "MKCOL";
    public const string Delete = "DELETE";
    public const string Move = "MOVE";
    public const string Copy = "COPY";
    public const string Put = "PUT";
    public const string Lock = "LOCK";
    public const string Unlock = "UNLOCK";
    public const string Acl = "ACL";
    public const string VersionControl = "VERSIONCONTROL";
    public const string Report = "REPORT";
    public const string Search = "SEARCH";
    public const string Checkout = "CHECKOUT";
    public const string Checkin = "CHECKIN";
    public const string Uncheckout = "UNCHECKOUT";
    public const string Restore = "RESTORE";
}

public enum EnumContentType
{
    XML,
    JSON
}
public enum EnumAcceptType
{
    XML,
    JSON
}

public enum ExistResult { None, Entry, Container }

public static class Constants
{
    public static class Notations
    {
        /// <summary>
        /// Path code compares against this char or its one-character string ordinally; RegulatePath
        /// also maps the platform separator onto it.
        /// </summary>
        public const char DirectorySeperator = '/';
    }
}
