using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Obroren.HelperLibrary;

public static class StringOperations
{
    /// <summary>
    /// Appends the ending only when the text does not already end with it.
    /// </summary>
    public static string SetEnding(string text, char ending) =>
        text.EndsWith(ending) ? text : text + ending;

    public static bool IsStringInArray(this string text, IEnumerable<string> array, StringComparison comparison) =>
        text != null && array.Any(s => string.Equals(text, s, comparison));

    public static bool IsStringStartsWith(string text, IEnumerable<char> startChars, StringComparison comparison) =>
        !string.IsNullOrEmpty(text) && startChars.Any(c => text.StartsWith(c.ToString(), comparison));

    /// <summary>
    /// Accepts true/false, yes/no, y/n, t/f, on/off and 1/0 in any case; anything else returns false
    /// and leaves value false.
    /// </summary>
    public static bool ParseBool(this string text, out bool value)
    {
        value = false;
        switch ((text ?? string.Empty).Trim().ToLowerInvariant())
        {
            case "true": case "yes": case "y": case "t": case "on": case "1":
                value = true;
                return true;
            case "false": case "no": case "n": case "f": case "off": case "0":
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Reads the stream as UTF-8 from its current position to the end.
    /// </summary>
    public static string MemoryStreamtoString(MemoryStream stream)
    {
        using var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// RFC 1123 form in UTC, as HTTP and WebDAV dates are written, e.g. "Sun, 06 Nov 1994 08:49:37 GMT".
    /// </summary>
    public static string DateToString(DateTime date) =>
        (date.Kind == DateTimeKind.Unspecified ? date : date.ToUniversalTime()).ToString("R");

    /// <summary>
    /// Hex MD5 of the UTF-8 text, used for entity tags.
    /// </summary>
    public static string GetStringHash(string text) =>
        Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();

    /// <summary>
    /// Splits text into its words: runs of letters or digits, with camel case and letter/digit
    /// boundaries split too ("MyFile2024" gives My, File, 2024).
    /// </summary>
    public static IEnumerable<string> Tokenize(string text) =>
        Regex.Matches(text ?? string.Empty, @"\p{Lu}?\p{Ll}+|\p{Lu}+(?!\p{Ll})|\p{L}+|\d+").Select(m => m.Value);

    /// <summary>
    /// A random key of the given number of decimal digits.
    /// </summary>
    public static string GetRandomKey(int digits)
    {
        var sb = new StringBuilder(digits);
        for (int i = 0; i < digits; i++)
            sb.Append((char)('0' + RandomNumberGenerator.GetInt32(10)));
        return sb.ToString();
    }

    /// <summary>
    /// True for a key of the shape GetRandomKey makes: 4 to 64 letters or digits.
    /// </summary>
    public static bool IsValidRandomKey(string key) =>
        !string.IsNullOrEmpty(key) && key.Length is >= 4 and <= 64 && key.All(char.IsLetterOrDigit);

    /// <summary>
    /// AES-GCM with a key derived from the given key text; the result is Base64 of nonce, tag and
    /// cipher text.
    /// </summary>
    public static string Encrypt(string key, string plainText)
    {
        var plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
        var data = new byte[12 + 16 + plain.Length];
        var nonce = data.AsSpan(0, 12);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(DeriveKey(key), 16);
        aes.Encrypt(nonce, plain, data.AsSpan(28), data.AsSpan(12, 16));
        return Convert.ToBase64String(data);
    }

    /// <summary>
    /// Reverses Encrypt. A wrong key or altered text throws CryptographicException.
    /// </summary>
    public static string Decrypt(string key, string cipherText)
    {
        var data = Convert.FromBase64String(cipherText);
        if (data.Length < 28)
            throw new CryptographicException("Cipher text is too short.");
        var plain = new byte[data.Length - 28];
        using var aes = new AesGcm(DeriveKey(key), 16);
        aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
        return Encoding.UTF8.GetString(plain);
    }

    private static byte[] DeriveKey(string key) => SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
}
