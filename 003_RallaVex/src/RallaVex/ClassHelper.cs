using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using System.Net.NetworkInformation;
using System.Linq;
using IniParser;

namespace RallaVex
{
    public partial class ClassHelper
    {
        /// <summary>
        /// True only when the per-user uninstall entry exists and its DisplayName equals this
        /// product name.
        /// </summary>
        internal static bool NeedUninstall()
        {
            try
            {
                RegistryKey r = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);

                // Opening can create the parent Uninstall key as a side effect.
                if (r == null)
                    r = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

                RegistryKey rk = r.OpenSubKey(Const.UninstallGuid, true);

                if (rk == null)
                    return false;

                object v = rk.GetValue("DisplayName", "");

                if (Const.ProductName == string.Format("{0}", v))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the per-user uninstall entry when install is true, or deletes it otherwise. All
        /// errors are swallowed.
        /// </summary>
        internal static void CreateUninstaller(bool install)
        {
            try
            {
                RegistryKey r = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);

                if (r == null)
                    r = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

                string path = GetInstallPath();
                string IconFile = Path.Combine(path, Const.MainIcon2);
                // The path is quoted so that an install folder containing spaces survives as one
                // argument in UninstallString.
                string UninstallFile = "\"" + Path.Combine(path, Path.GetFileName(GetCurrentFile())) + "\"";

                if (install)
                {
                    RegistryKey rk = r.OpenSubKey(Const.UninstallGuid, true) ?? r.CreateSubKey(Const.UninstallGuid);

                    rk.SetValue("DisplayName", Const.ProductName);
                    rk.SetValue("Publisher", Const.Publisher);
                    rk.SetValue("DisplayIcon", IconFile);
                    rk.SetValue("DisplayVersion", Application.ProductVersion);
                    rk.SetValue("URLInfoAbout", Const.URLInfoAbout);
                    rk.SetValue("Contact", Const.Contact);
                    // The yyyyMMdd form is the layout Windows expects for InstallDate.
                    rk.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                    rk.SetValue("UninstallString", UninstallFile + " /uninstall");

                    rk.Close();
                }
                else
                {
                    // DeleteSubKey throws if the key is missing; the catch then skips the Close
                    // calls below.
                    r.DeleteSubKey(Const.UninstallGuid);
                }

                r.Close();
                r.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the running executable into the install folder, where UninstallString points.
        /// </summary>
        internal static void SaveMy()
        {
            try
            {
                string path = GetInstallPath();
                string file = GetCurrentFile();
                File.Copy(file, Path.Combine(path, Path.GetFileName(file)), true);
            }
            catch { }
        }

        public static string GetCurrentFile()
        {
            try
            {
                Assembly _assembly = Assembly.GetExecutingAssembly();
                var path = new Uri(_assembly.CodeBase).LocalPath;
                return path;
            }
            catch { return ""; }
        }

        /// <summary>
        /// The result is cached in Const.InstallPath, so a later change to IsCurrentUser has no
        /// effect after the first call.
        /// </summary>
        internal static string GetInstallPath()
        {
            if (Const.InstallPath.Length > 0)
                return Const.InstallPath;

            string basePath = "";
            if (Program.cWork.IsCurrentUser)
                basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            else
                basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            basePath = Path.Combine(basePath, Const.MainPath);

            Const.InstallPath = basePath;
            return basePath;
        }

        /// <summary>
        /// Kills listed processes only in this session, leaving other users' instances running.
        /// </summary>
        internal static void WaitCloseProgram()
        {
            var process = Process.GetCurrentProcess();
            int currentSID = process.SessionId;

            foreach (var app in Const.CloseApps)
            {
                WaitCloseProgram(app, currentSID);
            }
        }

        private static void WaitCloseProgram(string app, int currentSID)
        {
            try
            {
                Process[] processList = Process.GetProcessesByName(app);

                for (int i = 0; i < processList.Length; i++)
                {
                    if (processList[i].SessionId != currentSID)
                        continue;

                    try
                    {
                        processList[i].Kill();
                    }
                    catch
                    {
                    }
                }

                // A short pause gives killed processes time to release file handles before files
                // are overwritten.
                Thread.Sleep(300);
            }
            catch
            { }
        }

        internal static void CheckingDependencies()
        {
            try
            {
                bool netVersion = true;
                bool psVerison = true;

                try
                {
                    RegistryKey rk = null;
                    RegistryKey baseKey =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                    rk = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full",
                       RegistryKeyPermissionCheck.ReadSubTree);
                    int installs = (int)rk.GetValue("Release", 0);
                    // A Release value of 528040 or higher means .NET Framework 4.8 or later; a
                    // missing key sets the flag to false through the catch.
                    if (installs < 528040)
                        netVersion = false;
                    rk.Dispose();
                    baseKey.Dispose();
                }
                catch { netVersion = false; }

                try
                {
                    int ps = 0;
                    RegistryKey rk = null;
                    RegistryKey baseKey =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                    rk = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell",
                       RegistryKeyPermissionCheck.ReadSubTree);
                    var keys = rk.GetSubKeyNames();
                    foreach (string key in keys)
                    {
                        // Checks each engine subkey, for example "1" and "3", and keeps the
                        // highest major version found.
                        var subKey = rk.OpenSubKey(key + @"\PowerShellEngine", RegistryKeyPermissionCheck.ReadSubTree);
                        if (subKey == null)
                            continue;

                        string psv = (string)subKey.GetValue("PowerShellVersion", "");

                        // "5.1.19041.1" gives a major version of 5; at least 5 is required.
                        var intps = ClassSystem.ToInt32(psv.Split(new char[] { '.' })[0]);
                        if (intps > ps) ps = intps;

                        subKey.Close();
                    }
                    rk.Dispose();
                    baseKey.Dispose();
                    if (ps < 5)
                        psVerison = false;
                }
                catch { psVerison = false; }

                // Missing dependencies only prompt the user and do not stop the installation.
                if (!netVersion)
                {
                    if (ClassSystem.MessageQuestion("Для работы программы необходимо обновить установленную версию Microsoft .NET Framework" + Environment.NewLine + Environment.NewLine +
                        "Нажмите \"Да\", чтобы перейти на страницу загрузки необходимого обновления.") == DialogResult.Yes)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("https://dotnet.microsoft.com/download/dotnet-framework/net48");
                        }
                        catch { }
                    }
                }

                if (!psVerison)
                {
                    if (ClassSystem.MessageQuestion("Для работы программы необходимо обновить установленную версию Windows PowerShell" + Environment.NewLine + Environment.NewLine +
                        "Нажмите \"Да\", чтобы перейти на страницу загрузки необходимого обновления.") == DialogResult.Yes)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("https://docs.microsoft.com/ru-ru/powershell/scripting/windows-powershell/wmf/setup/install-configure?view=powershell-7.1");
                        }
                        catch { }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Uses the account's loaded registry hive first; if that is unavailable, it falls back to
        /// replacing the current user name inside this user's AppData path.
        /// </summary>
        internal static string GetPathAppDataFormAccount(string account, string sidString)
        {
            try
            {
                var val = Registry.GetValue(@"HKEY_USERS\" + sidString + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "AppData", null);
                if (val != null)
                {
                    return string.Format("{0}", val);
                }
            }
            catch { }

            try
            {
                string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToLower();
                // The result is lower-cased, and the replacement only works when the current user
                // name appears as a whole folder segment.
                appdata = appdata.Replace(@"\" + Environment.UserName.ToLower() + @"\", @"\" + account.ToLower() + @"\");
                return appdata;
            }
            catch { return null; }
        }

        /// <summary>
        /// Builds the shortcut in the temp folder for ShortcutDesktop and ShortcutStartMenu to
        /// copy. On uninstall it only returns the names, including the old name, so both can be
        /// removed. It returns null on failure.
        /// </summary>
        internal static string[] CreateShortcut(bool install)
        {
            try
            {
                string path = GetInstallPath();

                if (!install)
                {
                    return new string[] { Path.Combine(Path.GetTempPath(), Const.ShortcutName2 + ".lnk"), Path.Combine(Path.GetTempPath(), Const.ShortcutNameOld + ".lnk") };
                }

                string[] ret = new string[]
                {
                        Path.Combine(Path.GetTempPath(), Const.ShortcutName2 + ".lnk")
                };

                WshShell shell = new WshShell();
                IWshShortcut scut = (IWshShortcut)shell.CreateShortcut(ret[0]);
                scut.Description = Const.ProductName;
                scut.IconLocation = Path.Combine(path, Const.MainIcon2);
                scut.TargetPath = Path.Combine(path, Const.MainFile2);
                scut.WorkingDirectory = Path.Combine(path, "Robot");
                scut.Save();

                return ret;
            }
            catch { return null; }
        }

        internal static void ShortcutDesktop(string shortcutfile, bool install)
        {
            try
            {
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (!Program.cWork.IsCurrentUser)
                    basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

                // Removal tries both the per-user and the all-users desktops regardless of the
                // current mode.
                if (!install)
                {
                    try
                    {
                        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetFileName(shortcutfile));
                        File.Delete(file);
                    }
                    catch { }

                    try
                    {
                        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), Path.GetFileName(shortcutfile));
                        File.Delete(file);
                    }
                    catch { }

                }
                else
                {
                    try
                    {
                        string file = Path.Combine(basePath, Path.GetFileName(shortcutfile));
                        File.Copy(shortcutfile, file, true);
                    }
                    catch { }

                }
            }
            catch { }
        }

        internal static void ShortcutStartMenu(string shortcutfile, bool install)
        {
            try
            {
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                if (!Program.cWork.IsCurrentUser)
                    basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

                if (!install)
                {
                    string sFile = Path.Combine(basePath, Const.StartMenuPath);

                    // Deletes the whole Start menu folder recursively, not just this shortcut.
                    Directory.Delete(sFile, true);

                    return;
                }

                try
                {
                    string file = Path.Combine(basePath, Const.StartMenuPath, Path.GetFileName(shortcutfile));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.Copy(shortcutfile, file, true);
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// isExistsAccess is true once the account's Roaming folder has been listed with at least
        /// one subfolder. Any failure, including a missing key, returns null.
        /// </summary>
        internal static string ReadRobotId(string account, out bool isExistsAccess )
        {
            isExistsAccess = false; 
            try
            {
                string path = GetFolderUsers(account);
                path = Path.Combine( path,"AppData",  "Roaming");
                if (!Directory.GetDirectories(path).Any()) return null;

                isExistsAccess = true;

                path = Path.Combine(path, "Zenrato RPA Data", "Setting", "setting.ini");
                // The folder is created so that a missing file, rather than a missing folder, is
                // what makes the read throw.
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                var parser = new FileIniDataParser();
                var ini = parser.ReadFile(path);
                // The stored ID is Base64-encoded.
                var RobotId = ClassSystem.FromBase64(ini["Main"]["OrkestrRobotId"]);
                return RobotId;
            }
            catch
            {
                return null; 
            }
        }
    }
}
