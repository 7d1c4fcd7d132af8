/*
 * String constants for object type names: document, collection, principal, user and role.
 */
namespace Obroren.Abstractions
{
    public static class ObjectTypes
    {
        public const string Document = "document";
        public const string Collection = "collection";
        public const string Principal = "principal";

        public const string User = "user";
        public const string Role = "role";
    }
}
