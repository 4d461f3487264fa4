using System;
using System.IO;
using Microsoft.Win32;

namespace RallaVex.Tests
{
    /// <summary>
    /// The Windows machine the installer expects, in this test run's own Mono registry and HOME:
    /// .NET 4.8 and PowerShell 5 present (so no dependency question pops up), a profiles folder
    /// with accounts, and a desktop folder. Reset() forgets any previous install.
    /// </summary>
    internal static class Machine
    {
        internal static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        internal static readonly string Profiles = Path.Combine(Home, "profiles");

        internal static void Reset(bool currentUser = true)
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full").SetValue("Release", 528040);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\PowerShell\3\PowerShellEngine").SetValue("PowerShellVersion", "5.1.19041.1");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList").SetValue("ProfilesDirectory", Profiles);
            Directory.CreateDirectory(Path.Combine(Profiles, "alice", "AppData", "Roaming", "Microsoft"));
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\RallaVex", false);

            Const.InstallPath = "";
            Program.cWork = new ClassWork();
            Program.cWork.Initialize();
            Program.cWork.IsCurrentUser = currentUser;
        }

        internal static string InstallPath => ClassHelper.GetInstallPath();
    }
}
