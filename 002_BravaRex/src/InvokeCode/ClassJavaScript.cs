/*
 * Shared static settings for JavaScript handling: a culture, a variable list, pipe-separated type
 * names and a code line offset.
 */
using System.Globalization;

namespace InvokeCode
{
    public static class ClassJavaScript
    {
        public static CultureInfo CurrentCulture = null;

        public static string ListVars { get; set; } = "";
        public static string ListTypes { get; set; } = "string|int|bool|double|float|decimal|Hashtable|List<object>|List<string>";

        public static int CodeOffsetLine = 0;
    }
}
