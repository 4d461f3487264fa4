// Stand-in for Windows Script Host's WshShell (a part of the Windows host): CreateShortcut gives
// an IWshShortcut whose Save writes the shortcut file, as "[Shortcut]" key=value text.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName) { FullName = fullName; }
            public string FullName { get; }
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save() => File.WriteAllLines(FullName, new[] {
                "[Shortcut]",
                "TargetPath=" + TargetPath,
                "WorkingDirectory=" + WorkingDirectory,
                "IconLocation=" + IconLocation,
                "Description=" + Description });
        }
    }
}
