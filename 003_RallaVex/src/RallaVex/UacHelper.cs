using System.Security.Principal;

namespace RallaVex
{
    internal static class UacHelper
    {
        /// <summary>
        /// True when the process runs with administrator rights.
        /// </summary>
        internal static bool IsProcessElevated
        {
            get
            {
                try
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch { return false; }
            }
        }
    }
}
