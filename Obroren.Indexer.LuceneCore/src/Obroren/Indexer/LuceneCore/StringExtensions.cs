/*
 * Provides string helpers: an uppercasing that folds the dotted and dotless i forms to plain I,
 * and a splitter into letter-or-digit words.
 */
namespace Obroren.Indexer.LuceneCore
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class StringExtensions
    {
        /// <summary>
        /// Null gives an empty string, and other characters go through the culture-dependent
        /// char.ToUpper. Only the four i forms are fixed regardless of culture, so "fİle" becomes
        /// "FILE".
        /// </summary>
        public static string ToUpperIndexable(this string inp)
        {
            return new string((inp ?? string.Empty).Select(ch =>
            {
                switch (ch)
                {
                    case 'ı':
                    case 'I':
                    case 'İ':
                    case 'i':
                        return 'I';

                    default:
                        return char.ToUpper(ch);
                }
            }).ToArray());
        }

        /// <summary>
        /// Any character that is not a letter or digit ends a word, and single-character words are
        /// dropped: "a big-cat 7" gives ["big", "cat"].
        /// </summary>
        public static List<string> Tokenize(this string inp)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(inp))
                return result;

            var curr = string.Empty;
            foreach (var ch in inp)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    curr += ch.ToString();
                }
                else
                {
                    if (curr.Length > 1)
                        result.Add(curr);
                    curr = string.Empty;
                }
            }

            if (curr.Length > 1)
                result.Add(curr);

            return result;
        }
    }
}
