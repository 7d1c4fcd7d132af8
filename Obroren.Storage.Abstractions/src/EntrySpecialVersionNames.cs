/*
 * Fixed version strings in zero-padded, three-part, three-digit form; all zeros marks the
 * workspace.
 */
namespace Obroren.Storage.Abstractions;

public static class EntrySpecialVersionNames
{
    public const string WorkSpaceVersion = "000.000.000";
    public const string FirstVersionNumber = "001.000.000";

}
