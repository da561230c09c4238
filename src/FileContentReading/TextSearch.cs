/*
 * Turns a user's search pattern into a case-insensitive regex and runs it over a string. Regex
 * special characters are taken literally, '*' matches a run of non-whitespace, and any run of
 * spaces matches any run of whitespace. RemoveExcessiveSpaces normalises whitespace in a text in a
 * similar way.
 */
using System.Text.RegularExpressions;

namespace FileJugglerCore.FileContentReading
{
    /// <summary>
    /// Helper class for text searching in strings and files
    /// </summary>
    public static class TextSearch
    {
        public static bool ContainsPattern(this string text, string pattern)
        {
            // An empty pattern matches the empty string at every position, so it returns true for
            // any text.
            return GetMatches(text, pattern).Count > 0;
        }

        public static MatchCollection GetMatches(this string text, string pattern)
        {

            return Regex.Matches(text, RegexWildCardAndEscape(pattern), RegexOptions.IgnoreCase);

        }

        public static string RegexWildCardAndEscape(string userInput)
        {
            var regexWildcard = userInput;
            // Backslash comes first so the backslashes added for the later characters are not
            // escaped a second time; '*' is left out because it becomes the wildcard.
            var chars = @"\[]^$.|?+(){}";
            foreach (var c in chars)
            {
                regexWildcard = regexWildcard.Replace(c.ToString(), "\\" + c.ToString());
            }
            // For example, "a*b c" becomes "a(\S+)b(\s+)c"; '*' needs at least one character.
            regexWildcard = regexWildcard.Replace("*", @"(\S+)");

            // Repeated spaces are collapsed first, so "a   b" yields a single (\s+) rather than
            // three.
            while (regexWildcard.Contains("  "))
            {
                regexWildcard = regexWildcard.Replace("  ", " ");
            }
            regexWildcard = regexWildcard.Replace(" ", @"(\s+)");

            return regexWildcard;
        }

        // Text manipulation

        public static string RemoveExcessiveSpaces(this string text)
        {
            var result = text;
            result = text.Trim();
            // Trim has already removed outer tabs, so only inner tabs turn into spaces and are
            // collapsed by the loop.
            result = result.Replace('\t', ' ');
            while (result.Contains("  "))
            {
                result = result.Replace("  ", " ");
            }
            return result;
        }

    }
}
