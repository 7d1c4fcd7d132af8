/*
 * Short keys for stored properties; the Description member stores "desc", not its own name.
 */
namespace Obroren.Storage.Abstractions;

public static class PropertyName
{
    public const string Lock = "lock";
    public const string Description = "desc";
    public const string Owner = "owner";
    public const string Title = "title";
    public const string ACL = "acl";
}
