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
        internal static readonly ClassWork cWork = new ClassWork();
        internal static readonly ClassData cData = new ClassData();
        internal static readonly Helpers.ClassHelpers helpers = new Helpers.ClassHelpers();
        internal static readonly ClassLog cLog = new ClassLog();
        internal static readonly TextOverlay ShowTextOverlay = new TextOverlay();
        internal static bool IsDebugMode = false;

        /// <summary>Stops the debugger's global keyboard hook; the agent sets none outside debug mode.</summary>
        internal static void StopGlobalHook() { }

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

            if (command == "capture")
            {
                // The "collect data by computer vision" tool: the user clicks the element, and the
                // block with its selector (into the property named next, Selector by default) is printed.
                using (var tool = new ClassTools.ClassCollectDataCV { PropertyName = args.Length > 1 ? args[1] : "Selector" })
                {
                    tool.Capture();
                    if (tool.ResultBlock == null) { Console.WriteLine("Cancelled"); return 1; }
                    Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(tool.ResultBlock, Newtonsoft.Json.Formatting.Indented));
                    return 0;
                }
            }
            if (command == "processed" && args.Length > 1)
            {
                // Reads the table of a block (a file as -capture prints it) and prints its rows.
                var block = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseUIBlock>(System.IO.File.ReadAllText(args[1]));
                using (var tool = new ClassTools.ClassCollectDataCV())
                    tool.Processed(block);
                if (block.Result.IsError) { Console.WriteLine(block.Result); return 1; }
                foreach (System.Data.DataRow row in ((System.Data.DataTable)block.Result.Value).Rows)
                    Console.WriteLine(string.Join("\t", row.ItemArray));
                return 0;
            }

            Console.WriteLine("ProcessAgent " + GetFullVersion());
            Console.WriteLine("  -serverdebug   run the remote-debug connector (server and robot from the robot settings)");
            Console.WriteLine("  -capture [Selector|Selector2]   pick an element on the screen and print its block");
            Console.WriteLine("  -processed FILE   read the table of the block in FILE and print its rows");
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
