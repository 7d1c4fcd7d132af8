using System.Globalization;
using System.Text.Json;

namespace Obroren.HelperLibrary;

public static class StringExtensions
{
    public static bool EqualsAny(this string text, IEnumerable<string> values, StringComparison comparison) =>
        text != null && values.Any(v => string.Equals(text, v, comparison));

    public static bool StartsWithAny(this string text, IEnumerable<string> prefixes, StringComparison comparison) =>
        text != null && prefixes.Any(p => text.StartsWith(p, comparison));

    /// <summary>
    /// The text without the leading occurrences of the prefix (compared ordinally).
    /// </summary>
    public static string TrimStart(this string text, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
            return text;
        while (text.StartsWith(prefix, StringComparison.Ordinal))
            text = text.Substring(prefix.Length);
        return text;
    }

    /// <summary>
    /// The parsed date, or null when the text is empty or no date.
    /// </summary>
    public static DateTime? TryParseAsDateTime(this string? text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
}

public static class ObjectExtensions
{
    /// <summary>
    /// The value as a JSON literal: a string becomes a quoted, escaped JSON string.
    /// </summary>
    public static string Jsonize(this object? value) => JsonSerializer.Serialize(value);
}

public static class DictionaryExtensions
{
    /// <summary>
    /// The value under the key as text, or the default when the key is missing or its value null.
    /// </summary>
    public static string GetDictValue(this IDictionary<string, object> dictionary, string key, string defaultValue) =>
        dictionary.TryGetValue(key, out var value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) ?? defaultValue : defaultValue;
}
