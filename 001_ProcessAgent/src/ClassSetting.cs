using System;
using System.IO;
using System.Text;
using IniParser;

namespace ProcessAgent
{
    /// <summary>
    /// The robot's settings as the installer's settings screen writes them: setting.ini in the
    /// user's roaming "Zenrato RPA Data\Setting" folder, server and robot id in Base64.
    /// </summary>
    internal class ClassSetting
    {
        public string OrkestrServer { get; set; } = "";
        public string OrkestrRobotId { get; set; } = "";

        /// <summary>
        /// The user's roaming folder found through the profile list, as the installer finds it;
        /// the application data folder where there is no profile list.
        /// </summary>
        internal static string FileRobotSetting
        {
            get
            {
                string roaming;
                try { roaming = Path.Combine(RallaVex.ClassHelper.GetFolderUsers(Environment.UserName), "AppData", "Roaming"); }
                catch { roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
                return Path.Combine(roaming, "Zenrato RPA Data", "Setting", "setting.ini");
            }
        }

        /// <summary>
        /// A missing or unreadable file leaves the values empty.
        /// </summary>
        public void LoadRobotSetting()
        {
            try
            {
                var ini = new FileIniDataParser().ReadFile(FileRobotSetting, Encoding.Default);
                OrkestrServer = ClassSystem.FromBase64(ini["Main"]["OrkestrServer"] ?? "");
                OrkestrRobotId = ClassSystem.FromBase64(ini["Main"]["OrkestrRobotId"] ?? "");
            }
            catch (Exception ex)
            {
                SimpleLogger.Logger.Log(ex);
            }
        }
    }
}
