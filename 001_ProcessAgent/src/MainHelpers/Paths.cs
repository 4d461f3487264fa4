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
        /// The marker file cv.test switches on the computer-vision tool's process log.
        /// </summary>
        public static bool IsCVTest
        {
            get
            {
                try { return File.Exists(Path.Combine(PathData, "cv.test")); }
                catch { return false; }
            }
        }

        /// <summary>
        /// The table detector program, in the TableDetectorCV folder beside the agent.
        /// </summary>
        public static string FileTableDetectorCV => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TableDetectorCV", Path.DirectorySeparatorChar == '\\' ? "TableDetector.exe" : "TableDetector");

        /// <summary>
        /// A new file name with the extension in the temp folder.
        /// </summary>
        public static string GetTempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);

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
