/*
 * Defines the two format choices for requests and responses, and constants for HTTP method names.
 * EnumAcceptType decides how a request body is read. When it is JSON, the PropFind and PropPatch
 * request classes convert the body to XML and then parse it the same way as an XML body. The verb
 * constants are uppercase method-name strings and include the WebDAV extension methods.
 */
namespace Obroren.Web.DAV.Server
{
    public enum EnumAcceptType { XML, JSON };
    public enum EnumContentType { XML, JSON };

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
}
