using System.Text.RegularExpressions;

namespace SAPhelpers
{
    public static class ClassWildcard
    {
        /// <summary>
        /// Whole-text match where "*" stands for any run of characters and "?" for one. Null text
        /// or pattern never matches.
        /// </summary>
        public static bool IsMatch(string text, string pattern, bool ignoreCase)
        {
            if (text == null || pattern == null) return false;
            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, regex, (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None) | RegexOptions.Singleline);
        }
    }
}
