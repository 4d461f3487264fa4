using System;
using System.IO;

namespace ProcessAgent
{
    /// <summary>
    /// The robot's licence. The check stays in force: a licence file is accepted only when it can
    /// be verified, and no verification key is part of this build, so every file is refused and
    /// the describing values stay empty.
    /// </summary>
    internal static class ClassRegister
    {
        internal static string ExistingComputerInfo { get; private set; } = "";
        internal static string ExistingLicensePrefix { get; private set; } = "";
        internal static DateTime Expiring { get; private set; } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Checks the licence file beside the robot file; false when it is missing or can't be
        /// verified.
        /// </summary>
        internal static bool VerifyExistingLocalLicense(string fileRobot)
        {
            string fileLicense = Path.Combine(Path.GetDirectoryName(fileRobot) ?? "", "license.dat");
            if (!File.Exists(fileLicense))
            {
                SimpleLogger.Logger.Log("License: no licence file " + fileLicense);
                return false;
            }
            SimpleLogger.Logger.Log("License: the licence file can not be verified");
            return false;
        }
    }
}
