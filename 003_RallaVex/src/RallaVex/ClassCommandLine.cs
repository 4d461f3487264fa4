using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace RallaVex
{
    /// <summary>
    /// Switch flags are static, so Parse sets process-wide state; a switch that is absent leaves
    /// its default.
    /// </summary>
    class ClassCommandLine
    {
        public static bool Silent = false;
        public static bool SilentMsi = false;
        public static bool Uninstall = false;
        public static bool All = false;
        public static bool Current = false;
        public static bool Unattended = false;
        public static bool Attended = false;

        internal static void Parse(string[] args)
        {
            try
            {
                List<string> argsList = new List<string>();
                argsList.AddRange(args);
                // The first element is taken to be the executable path, as with
                // GetCommandLineArgs; an empty array throws, and the catch leaves all flags false.
                argsList.RemoveAt(0);

                while (argsList.Count > 0)
                {
                    string sOrg = argsList[0];
                    // Matching ignores case, and "/" and "-" prefixes are equivalent; unknown
                    // arguments are ignored.
                    string sLow = argsList[0].ToLower();
                    argsList.RemoveAt(0);

                    // This switch sets Silent, not SilentMsi, so it behaves the same as /silent.
                    if (sLow == "/silentmsi" || sLow == "-silentmsi")
                    {
                        Silent = true;
                    }
                    else if (sLow == "/silent" || sLow == "-silent")
                    {
                        Silent = true;
                    }
                    else if (sLow == "/uninstall" || sLow == "-uninstall")
                    {
                        Uninstall = true;
                    }
                    else if (sLow == "/all" || sLow == "-all")
                    {
                        All = true;
                    }
                    else if (sLow == "/current" || sLow == "-current")
                    {
                        Current = true;
                    }
                    else if (sLow == "/unattended" || sLow == "-unattended")
                    {
                        Unattended = true;
                    }
                    else if (sLow == "/attended" || sLow == "-attended")
                    {
                        Attended = true;
                    }
                }
            }
            catch { }
        }
    }
}
