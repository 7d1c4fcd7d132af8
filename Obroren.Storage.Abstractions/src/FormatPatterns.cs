/*
 * Date patterns with the largest unit first; the second ends with a zz offset such as +02.
 */
namespace Obroren.Storage.Abstractions;

public static class FormatPatterns
{
    public const string SortableStdDatePattern = "yyyy-MM-dd HH:mm:ss";
    public const string UniversalDatePattern = "yyyy-MM-dd-HH-mm-sszz";
}
