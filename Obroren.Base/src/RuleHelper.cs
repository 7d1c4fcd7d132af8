/*
 * Checks a proposed resource name. On failure it returns false and puts a localized reason in the
 * out parameter. The checks run in order and the first failure wins.
 */
using Obroren.HelperLibrary;

namespace Obroren.Base;

public static class RuleHelper
{
    static char[] invalidStartingCharacters = Array.Empty<char>();
    public static bool IsValidFileName(string? filename, out string reason)
    {
        reason = "";
        if (string.IsNullOrWhiteSpace(filename))
        {
            reason = Properties.Resources.EmptyResourceName;
            return false;
        }
        if (filename.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        {
            reason = Properties.Resources.InvalidResourceName;
            return false;
        }

        // The disallowed prefixes come from invalidStartingCharacters, which starts out empty
        // here.
        if (StringOperations.IsStringStartsWith(filename, invalidStartingCharacters, StringComparison.OrdinalIgnoreCase))
        {
            reason = Properties.Resources.ResourceNameHasInvalidStartingCharacter;
            return false;
        }
        
        return true;
    }
}
