namespace ProcessAgent.Properties
{
    internal static class Resources
    {
        internal static string HighlightCtrl => "Click the element to capture (Esc cancels)";
        internal static string CVNoTableWasFound => "No table was found under the element ({0} tables detected on the screen)";
    }
}
