using System;
using System.Net;
using System.Text;
using xNet;

namespace ProgramProxy
{
    /// <summary>
    /// Process-wide proxy options, loaded once from the program settings and shared by every
    /// request.
    /// </summary>
    public static class Setting
    {
        public static bool NoProxy { get; set; } = false;
        public static bool SystemProxy { get; set; } = false;
        public static bool ManualProxy { get; set; } = false;
        public static string Address { get; set; } = "";
        public static int Port { get; set; } = 0;
        public static int Type { get; set; } = 0;
        public static bool Authentication { get; set; } = false;
        public static string Username { get; set; } = "";
        public static string Password { get; set; } = "";

        private static bool IsInitialized = false;

        /// <summary>
        /// Idempotent: later calls do nothing, so a temporary override is not reset by a reload.
        /// </summary>
        public static void Initialize()
        {
            if (IsInitialized) return;

            LoadSetting();

            IsInitialized = true;
        }

        private static void LoadSetting()
        {
            try
            {
                // Defaults are applied first so that a parse failure partway through leaves no mix
                // of old and new values.
                DefaultSetting();

                NoProxy = bool.Parse(RallaVex.Program.cSetting.Proxy_NoProxy);
                SystemProxy = bool.Parse(RallaVex.Program.cSetting.Proxy_SystemProxy);
                ManualProxy = bool.Parse(RallaVex.Program.cSetting.Proxy_ManualProxy);
                Address = RallaVex.Program.cSetting.Proxy_Address;
                Port = int.Parse(RallaVex.Program.cSetting.Proxy_Port);
                Type = int.Parse(RallaVex.Program.cSetting.Proxy_Type);
                Authentication = bool.Parse(RallaVex.Program.cSetting.Proxy_Authentication);
                Username = RallaVex.Program.cSetting.Proxy_Username;
                Password = RallaVex.Program.cSetting.Proxy_Password;
            }
            catch
            {
                DefaultSetting();
                SaveSetting();
            }
        }

        private static void DefaultSetting()
        {
            NoProxy = false;
            SystemProxy = true;
            ManualProxy = false;
            Address = "";
            Port = 0;
            Type = 0;
            Authentication = false;
            Username = "";
            Password = "";
        }

        /// <summary>
        /// Failures are swallowed; a save error leaves the in-memory values as they are.
        /// </summary>
        public static void SaveSetting()
        {
            try
            {
                RallaVex.Program.cSetting.Proxy_NoProxy = NoProxy.ToString();
                RallaVex.Program.cSetting.Proxy_SystemProxy = SystemProxy.ToString();
                RallaVex.Program.cSetting.Proxy_ManualProxy = ManualProxy.ToString();
                RallaVex.Program.cSetting.Proxy_Address = Address;
                RallaVex.Program.cSetting.Proxy_Port = Port.ToString();
                RallaVex.Program.cSetting.Proxy_Type = Type.ToString();
                RallaVex.Program.cSetting.Proxy_Authentication = Authentication.ToString();
                RallaVex.Program.cSetting.Proxy_Username = Username;
                RallaVex.Program.cSetting.Proxy_Password = Password;
                RallaVex.Program.cSetting.SaveSetting();
            }
            catch
            {
            }
        }

        private static string ToBase64(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Input that is not valid Base64 is returned unchanged, so plain text is passed through.
        /// </summary>
        private static string FromBase64(string value)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Returns null when no proxy applies, when the mode is NoProxy, or when building the
        /// client throws.
        /// </summary>
        public static ProxyClient GetProxyClient(Uri address)
        {
            if (!IsInitialized) Initialize();

            ProxyClient proxy = null;

            try
            {
                if (SystemProxy)
                {
                    Uri proxyUri = WebRequest.DefaultWebProxy.GetProxy(address);
                    // DefaultWebProxy returns the target address itself when the request bypasses
                    // the proxy, so equality means a direct connection.
                    if (address.ToString() != proxyUri.ToString())
                    {
                        proxy = ProxyClient.Parse(proxyUri.ToString());
                    }
                }
                else if (ManualProxy)
                {
                    // Type codes: 0 HTTP, 1 SOCKS4, 2 SOCKS4a, 3 SOCKS5; any other value yields
                    // null.
                    if (Type == 0)
                    {
                        HttpProxyClient p = new HttpProxyClient(Address, Port);
                        if (Authentication)
                        {
                            p.Username = Username;
                            p.Password = Password;
                        }
                        proxy = p;
                    }

                    if (Type == 1)
                    {
                        Socks4ProxyClient p = new Socks4ProxyClient(Address, Port);
                        if (Authentication)
                        {
                            p.Username = Username;
                            p.Password = Password;
                        }
                        proxy = p;
                    }

                    if (Type == 2)
                    {
                        Socks4AProxyClient p = new Socks4AProxyClient(Address, Port);
                        if (Authentication)
                        {
                            p.Username = Username;
                            p.Password = Password;
                        }
                        proxy = p;
                    }

                    if (Type == 3)
                    {
                        Socks5ProxyClient p = new Socks5ProxyClient(Address, Port);
                        if (Authentication)
                        {
                            p.Username = Username;
                            p.Password = Password;
                        }
                        proxy = p;
                    }
                }
            }
            catch
            {
            }

            return proxy;
        }

        /// <summary>
        /// Only the system proxy and the manual HTTP type (0) can be expressed as an IWebProxy; the
        /// SOCKS types return null here.
        /// </summary>
        public static IWebProxy GetWebProxy(Uri address)
        {
            if (!IsInitialized) Initialize();

            IWebProxy proxy = null;

            try
            {
                if (SystemProxy)
                {
                    Uri proxyUri = WebRequest.DefaultWebProxy.GetProxy(address);
                    if (address.ToString() != proxyUri.ToString())
                    {
                        var objProxy = new WebProxy(proxyUri);
                        // UserInfo "user:pa:ss" splits into "user" and "pa:ss" because the limit
                        // is 2; a name with no colon sets no credentials.
                        string[] proxyUserInfo = proxyUri.UserInfo.Split(new char[] { ':' }, 2);
                        if (proxyUserInfo.Length == 2)
                        {
                            objProxy.Credentials = new NetworkCredential(proxyUserInfo[0], proxyUserInfo[1]);
                        }
                        proxy = objProxy;
                    }
                }
                else if (ManualProxy)
                {
                    if (Type == 0)
                    {
                        var objProxy = new WebProxy(Address, Port);
                        if (Authentication)
                        {
                            objProxy.Credentials = new NetworkCredential(Username, Password);
                        }
                        proxy = objProxy;
                    }
                }
            }
            catch
            {
            }

            return proxy;
        }

        /// <summary>
        /// Expects nine fields joined by "|||" in the same order as the properties. The values are
        /// not saved.
        /// </summary>
        public static void SetTemporaryProxy(string strline)
        {
            try
            {
                // Loading first ensures that a later Initialize call cannot overwrite the values
                // set below.
                Initialize();

                // RemoveEmptyEntries drops empty fields, so an empty address or user name shifts
                // the fields that follow.
                var sp = strline.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                NoProxy = bool.Parse(sp[0]);
                SystemProxy = bool.Parse(sp[1]);
                ManualProxy = bool.Parse(sp[2]);
                Address = sp[3];
                Port = int.Parse(sp[4]);
                Type = int.Parse(sp[5]);
                Authentication = bool.Parse(sp[6]);
                Username = sp[7];
                Password = sp[8];
            }
            catch
            {
            }
        }
    }
}
