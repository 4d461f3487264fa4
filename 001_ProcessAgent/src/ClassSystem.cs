using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ProcessAgent
{
    /// <summary>
    /// The agent's helpers; the Base64 ones are the installer's (RallaVex.ClassSystem).
    /// </summary>
    public static partial class ClassSystem
    {
        internal static string ToBase64(string value) => RallaVex.ClassSystem.ToBase64(value);

        internal static string FromBase64(string value) => RallaVex.ClassSystem.FromBase64(value);

        private static NetworkInterface MainInterface =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Count)
                .FirstOrDefault();

        /// <summary>
        /// The IPv4 address of the main network interface; "" when there is none.
        /// </summary>
        internal static string GetIP()
        {
            try
            {
                return MainInterface?.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// The MAC address of the main network interface as "AA-BB-CC-DD-EE-FF"; "" when there is none.
        /// </summary>
        internal static string GetMAC()
        {
            try
            {
                byte[] bytes = MainInterface?.GetPhysicalAddress().GetAddressBytes() ?? new byte[0];
                return string.Join("-", bytes.Select(b => b.ToString("X2")));
            }
            catch { return ""; }
        }

        /// <summary>
        /// The local time zone's offset from UTC in minutes, e.g. "180" for UTC+3.
        /// </summary>
        internal static string GetTimezone()
        {
            return ((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes).ToString();
        }
    }
}
