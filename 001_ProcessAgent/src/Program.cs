using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using Sherpa.RemoteDebug;

namespace ProcessAgent
{
    internal static class Program
    {
        internal static readonly string ThisSID = GetSID();
        internal static readonly int ThisPID = Process.GetCurrentProcess().Id;
        internal static ClassSetting cSetting = null;

        /// <summary>
        /// One switch a job: -serverdebug runs the remote-debug connector with the robot settings
        /// that the installer wrote, and its code is the exit code.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0].ToLower().TrimStart('-', '/') : "";
            if (command == "serverdebug")
            {
                cSetting = new ClassSetting();
                cSetting.LoadRobotSetting();
                if (!Uri.IsWellFormedUriString(cSetting.OrkestrServer, UriKind.Absolute))
                {
                    Console.WriteLine("No server in the robot settings " + ClassSetting.FileRobotSetting);
                    return 1;
                }
                return ServerDebugConnector.Run(new ConnectorProfile(cSetting.OrkestrServer, cSetting.OrkestrRobotId));
            }

            Console.WriteLine("ProcessAgent " + GetFullVersion());
            Console.WriteLine("  -serverdebug   run the remote-debug connector (server and robot from the robot settings)");
            return 1;
        }

        /// <summary>
        /// The user's security id; the user name where the runtime has none (Mono).
        /// </summary>
        private static string GetSID()
        {
            try { return WindowsIdentity.GetCurrent().User.Value; }
            catch { return Environment.UserName; }
        }

        internal static string GetFullVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
