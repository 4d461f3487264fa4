/*
 * Fixed names, identifiers and paths used when installing, updating and removing the runtime. The
 * paths are relative and use backslashes. The lists name files to back up, processes to close and
 * files to leave out of updates. InstallPath and DefaultLanguage can be set at run time; every
 * other member is readonly.
 */
namespace RallaVex
{
    public static class Const
    {
        /// <summary>
        /// Kept in braced GUID form.
        /// </summary>
        public static readonly string UninstallGuid = "{16EF0C22-75AB-4453-A40A-E3901BD073DA}";
        public static readonly string PluginVersion = "1.0.9";
        /// <summary>
        /// Starts empty and holds a value only once code assigns it.
        /// </summary>
        public static string InstallPath { get; set; } = "";

        public static readonly string ProductName = "DalroNo Runtime";
        public static readonly string StartMenuPath = "DalroNo";
        public static readonly string ShortcutName2 = "Sherpa Assistant";
        public static readonly string ShortcutNameOld = "Sherpa Robot";
        public static readonly string MainPath = "DalroNo";
        public static readonly string MainFile2 = @"Robot\SherpaAssistant.exe";
        public static readonly string MainIcon2 = @"Robot\ProcessAgent.ico";
        public static readonly string MainFile3 = @"Robot\ProcessAgent.exe";
        public static readonly string Publisher = "Northwind Automation";
        public static readonly string URLInfoAbout = "http://vendor.example";
        public static readonly string Contact = "manager@vendor.example";
        public static readonly bool EnableConfirmLicense = false;
        public static readonly string RDPRemote = @"Robot\Remote\RDP\DalroNoRemote.exe";
        public static readonly string RDPRemoteRegister = @"Robot\Remote\RDP\RemoteRegister.exe";
        public static readonly string CitrixRegister = @"Robot\Remote\RDP\CitrixRegister.exe";
        public static readonly string FirewallManagement = @"Robot\FirewallManagement.exe";
        /// <summary>
        /// Relative paths, rooted at a common base folder, to be kept across an update.
        /// </summary>
        public static readonly string[] BackupFiles = new string[] { @"Robot\license.dat", @"Robot\Setting\setting.ini",
                                                                     @"Designer\Settings\settings.json", @"Designer\Settings\MyBlocksTemplate.xaml", 
                                                                     @"Designer\Settings\PublishAsOrkestr.ini", @"Designer\Settings\SherpaGit.ini" };
        /// <summary>
        /// Process names given without extension, the form that Process.GetProcessesByName takes.
        /// </summary>
        public static readonly string[] CloseApps = new string[] { "DiagramDesigner", "ProcessAgent", "DalroNoRemote", "ProcessAgentHost", "SherpaAssistant" };
        /// <summary>
        /// File names only, with no folder part.
        /// </summary>
        public static readonly string[] ExcludeUpdateFiles = new string[] { "DalroNoPluginRDP.dll" };
        /// <summary>
        /// A culture name in language-region form, usable with CultureInfo.
        /// </summary>
        public static string DefaultLanguage { get; set; } = "ru-RU";
    }
}
