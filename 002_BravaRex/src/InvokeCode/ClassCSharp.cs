using System.Globalization;

namespace InvokeCode
{
    public static class ClassCSharp
    {
        /// <summary>
        /// Shared process-wide state; every instance reads and writes the same values.
        /// </summary>
        public static CultureInfo CurrentCulture = null;

        public static string ListVars { get; set; } = "";

        public static string ListTypes { get; set; } =
            "string|int|bool|float|decimal|DataTable|Hashtable|List<object>|List<string>|object";

        /// <summary>
        /// Set by GenerateCode to the number of generated lines placed before the user code, then
        /// passed when formatting compile diagnostics.
        /// </summary>
        public static int CodeOffsetLine = 0;
    }
}
