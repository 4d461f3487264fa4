namespace InvokeCode
{
    public static class ClassCSharp
    {
        /// <summary>
        /// Set by GenerateCode to the number of generated lines placed before the user code, then
        /// passed when formatting compile diagnostics.
        /// </summary>
        public static int CodeOffsetLine = 0;
    }
}
