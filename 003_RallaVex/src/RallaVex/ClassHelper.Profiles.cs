using Microsoft.Win32;
using System;
using System.IO;

namespace RallaVex
{
    /// <summary>
    /// Where a Windows account's profile folder is; shared with ProcessAgent, which reads the
    /// robot settings that the installer writes there.
    /// </summary>
    public partial class ClassHelper
    {
        /// <summary>
        /// Throws if the ProfileList key or its value is absent; callers must catch this.
        /// </summary>
        internal static string GetFolderUsers(string account = "")
        {
            string path;
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
            {
                path = key.GetValue("ProfilesDirectory").ToString();
                path = Environment.ExpandEnvironmentVariables(path);
                if (!String.IsNullOrEmpty(account)) {
                    path = Path.Combine(path, account);
                }           
            }
            return path;
        }

    }
}
