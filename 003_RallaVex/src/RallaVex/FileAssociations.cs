using Microsoft.Win32;

namespace RallaVex
{
    /// <summary>
    /// Per-user file associations under HKCU\Software\Classes.
    /// </summary>
    public static class FileAssociations
    {
        public class FileAssociation
        {
            public string Extension { get; set; }
            public string ProgId { get; set; }
            public string FileTypeDescription { get; set; }
            public string ExecutableFilePath { get; set; }
            public string IconFilePath { get; set; }
        }

        /// <summary>
        /// Writes each association whose values differ from the stored ones; returns true when
        /// anything was written.
        /// </summary>
        public static bool EnsureAssociationsSet(params FileAssociation[] associations)
        {
            bool madeChanges = false;
            foreach (FileAssociation association in associations)
            {
                madeChanges |= SetKeyDefaultValue(@"Software\Classes\" + association.Extension, association.ProgId);
                madeChanges |= SetKeyDefaultValue(@"Software\Classes\" + association.ProgId, association.FileTypeDescription);
                madeChanges |= SetKeyDefaultValue(@"Software\Classes\" + association.ProgId + @"\DefaultIcon", association.IconFilePath);
                madeChanges |= SetKeyDefaultValue(@"Software\Classes\" + association.ProgId + @"\shell\open\command", "\"" + association.ExecutableFilePath + "\" \"%1\"");
            }
            return madeChanges;
        }

        private static bool SetKeyDefaultValue(string keyPath, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                if (key.GetValue(null) as string == value) return false;
                key.SetValue(null, value);
                return true;
            }
        }
    }
}
