namespace IniParser.Helpers
{
    static class Assert
    {
        /// <summary>
        /// Only the ordinary space character counts; tabs and other whitespace pass this check.
        /// </summary>
        internal static bool StringHasNoBlankSpaces(string s)
        {
            return !s.Contains(" ");
        }
    }
}
