using System;
using System.IO;

namespace MainHelpers
{
    /// <summary>
    /// The robot's folders and marker files, under the user's application data
    /// ("sherpa-rpa-data"). Shared by ProcessAgent and SAPhelpers.
    /// </summary>
    public static class Paths
    {
        private static string PathData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data");

        /// <summary>
        /// The marker file lorrotix.test switches on test logging and dumps; any error counts as off.
        /// </summary>
        public static bool IsLorrotixTest
        {
            get
            {
                try { return File.Exists(Path.Combine(PathData, "lorrotix.test")); }
                catch { return false; }
            }
        }

        /// <summary>
        /// The robot program that is running (Robot\ProcessAgent.exe when installed); its licence
        /// file lies beside it.
        /// </summary>
        public static string FileRobot => System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "";

        /// <summary>
        /// The log folder, created on first use; the temp folder when it can't be.
        /// </summary>
        public static string PathLog
        {
            get
            {
                try { return Directory.CreateDirectory(Path.Combine(PathData, "Log")).FullName; }
                catch { return Path.GetTempPath(); }
            }
        }
    }
}
