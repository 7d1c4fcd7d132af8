/*
 * String constants for property names; all are lowercase except SHA512, and Description is stored
 * as "desc".
 */
namespace Obroren.Abstractions
{
    public static class PropertyName
    {
        public const string Lock = "lock";
        public const string Description = "desc";
        public const string Owner = "owner";
        public const string Title = "title";
        public const string ACL = "acl";
        public const string SHA512 = "SHA512";
    }
}
