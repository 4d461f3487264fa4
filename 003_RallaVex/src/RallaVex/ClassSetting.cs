/*
 * Keeps the application's settings as strings and moves them to and from a ClassRegistrySetting
 * store, one key per property. Initialize creates and initializes the store and then calls
 * LoadSetting. cRegistrySetting starts null, so IsError, LoadSetting and SaveSetting depend on
 * Initialize having run first. Every step swallows its exceptions, so a failure partway through
 * loading leaves the remaining properties at their earlier values. On load, the two numeric
 * settings fall back to defaults when they aren't positive. Proxy credentials are kept in the
 * store as Base64 of their UTF-8 text.
 */
using RallaVex;

namespace RallaVex
{
    internal class ClassSetting
    {
        /// <summary>
        /// Reads straight through to the store, so reading this before Initialize throws a
        /// NullReferenceException rather than returning a flag.
        /// </summary>
        public bool IsError
        {
            get { return cRegistrySetting.IsError; }
        }

        internal void Initialize()
        {
            try
            {
                // The store must exist and be initialized before LoadSetting reads keys from it.
                // If construction throws, the field stays null and the catch hides the failure.
                cRegistrySetting = new ClassRegistrySetting();
                cRegistrySetting.Initialize();
                LoadSetting();
            }
            catch { }
        }

        public void LoadSetting()
        {
            try
            {             
                OrkestrServer = cRegistrySetting["OrkestrServer"];
                AutoDeleteLogsDays = cRegistrySetting["AutoDeleteLogsDays"];
                // ClassSystem.ToInt32 returns -1 for empty or unparsable text, so "" becomes "7",
                // as does "0". "14" is kept, and so is "0x0E", because the hex form parses to 14.
                if (ClassSystem.ToInt32(AutoDeleteLogsDays)<=0)
                    AutoDeleteLogsDays ="7";

                LogoutUnattendedNotJob = cRegistrySetting["LogoutUnattendedNotJob"];
                if (ClassSystem.ToInt32(LogoutUnattendedNotJob) <= 0)
                    LogoutUnattendedNotJob = "90";
                
                Proxy_NoProxy = cRegistrySetting["Proxy_NoProxy"];
                Proxy_SystemProxy = cRegistrySetting["Proxy_SystemProxy"];
                Proxy_ManualProxy = cRegistrySetting["Proxy_ManualProxy"];
                Proxy_Address = cRegistrySetting["Proxy_Address"];
                Proxy_Port = cRegistrySetting["Proxy_Port"];
                Proxy_Type = cRegistrySetting["Proxy_Type"];
                Proxy_Authentication = cRegistrySetting["Proxy_Authentication"];
                // FromBase64 returns "" for anything that isn't valid Base64, so a corrupt stored
                // credential loads as empty rather than throwing.
                Proxy_Username = ClassSystem.FromBase64(cRegistrySetting["Proxy_Username"]);
                Proxy_Password = ClassSystem.FromBase64(cRegistrySetting["Proxy_Password"]);
            }
            catch { }         
        }       

        public void SaveSetting()
        {
            try
            {
                // Values are written exactly as held, with no defaults applied here. An empty day
                // count is saved empty and only replaced with its default on the next load.
                cRegistrySetting["OrkestrServer"] = OrkestrServer;
                cRegistrySetting["AutoDeleteLogsDays"] = AutoDeleteLogsDays;
                cRegistrySetting["LogoutUnattendedNotJob"] = LogoutUnattendedNotJob;
                cRegistrySetting["Proxy_NoProxy"] = Proxy_NoProxy.ToString();
                cRegistrySetting["Proxy_SystemProxy"] = Proxy_SystemProxy.ToString();
                cRegistrySetting["Proxy_ManualProxy"] = Proxy_ManualProxy.ToString();
                cRegistrySetting["Proxy_Address"] = Proxy_Address;
                cRegistrySetting["Proxy_Port"] = Proxy_Port.ToString();
                cRegistrySetting["Proxy_Type"] = Proxy_Type.ToString();
                cRegistrySetting["Proxy_Authentication"] = Proxy_Authentication.ToString();
                cRegistrySetting["Proxy_Username"] = ClassSystem.ToBase64(Proxy_Username);
                cRegistrySetting["Proxy_Password"] = ClassSystem.ToBase64(Proxy_Password);
            }
            catch { }                  
        }

        /// <summary>
        /// Set by Initialize and shared by every load and save.
        /// </summary>
        public ClassRegistrySetting cRegistrySetting = null;

        public string OrkestrServer { get; set; } = "";
        public string AutoDeleteLogsDays { get; set; } = "";
        public string LogoutUnattendedNotJob { get; set; } = "";
        public string Proxy_NoProxy { get; set; } = "False";
        public string Proxy_SystemProxy { get; set; } = "True";
        public string Proxy_ManualProxy { get; set; } = "False";
        public string Proxy_Address { get; set; } = "";
        public string Proxy_Port { get; set; } = "0";
        public string Proxy_Type { get; set; } = "0";
        public string Proxy_Authentication { get; set; } = "False";
        public string Proxy_Username { get; set; } = "";
        public string Proxy_Password { get; set; } = "";
        /// <summary>
        /// These two flags are neither read nor written by LoadSetting or SaveSetting, so they last
        /// only for the life of the object.
        /// </summary>
        public bool OpenPortRemoteDebug { get; set; } = false;
        public bool OpenPortVNCServer { get; set; } = false;
    }
}
