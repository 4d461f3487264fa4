using Microsoft.Win32;
using System;

namespace RallaVex
{
    /// <summary>
    /// Stores options under HKLM when it is writable, otherwise under HKCU. IsError is true when
    /// neither could be opened.
    /// </summary>
    public class ClassRegistrySetting
    {


        public bool IsError { get => (MainKey == null); }

        private RegistryKey MainKey = null;

        internal void Initialize()
        {
            try
            {
                MainKey = Registry.LocalMachine.CreateSubKey(@"Software\ZenratoRPA\ZenratoRPAService", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch
            {
                MainKey = null;
            }

            if (MainKey != null)
                return;

            try
            {
                MainKey = Registry.CurrentUser.CreateSubKey(@"Software\ZenratoRPA\ZenratoRPAService", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception ex)
            {
                SimpleLogger.Logger.Log(ex);
            }
        }

        public string this[string key]
        {
            get
            {
                if (MainKey == null)
                    return "";

                // A missing value is created as an empty string on read, so every key read here is
                // left present.
                object val = MainKey.GetValue(key, null);

                if (val == null)
                    MainKey.SetValue(key, "");

                return string.Format("{0}", val);
            }
            set
            {
                if (MainKey == null)
                    return;

                MainKey.SetValue(key, value);
            }
        }
    }
}
