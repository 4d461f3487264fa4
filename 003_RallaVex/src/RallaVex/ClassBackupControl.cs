using System.Collections.Generic;
using System.IO;

namespace RallaVex
{
    /// <summary>
    /// Snapshots selected install files to temp copies so they can be put back after an install or
    /// uninstall.
    /// </summary>
    public class ClassBackupControl
    {
        public enum BackupCreatorEnum
        {
            None,
            Install,
            Uninstall
        }

        public BackupCreatorEnum BackupCreator = BackupCreatorEnum.None;

        /// <summary>
        /// Keyed by temp file because GetTempFileName gives each entry a unique path.
        /// </summary>
        Dictionary<string, string> Files = new Dictionary<string, string>(); //TEMPFILE, ORIGINALFILE

        public ClassBackupControl(BackupCreatorEnum backupCreator)
        {
            this.BackupCreator = backupCreator;

            string InstallPath = ClassHelper.GetInstallPath();

            foreach (string BackupFile in Const.BackupFiles)
            {
                try
                {
                    FileInfo file = new FileInfo(Path.Combine(InstallPath, BackupFile));

                    // Only files that exist and are longer than 5 bytes are tracked; others are
                    // neither backed up nor restored.
                    if (file.Exists && file.Length > 5)
                    {
                        // GetTempFileName creates an empty file immediately, so Dispose must run
                        // to remove it.
                        string TempFile = Path.GetTempFileName();
                        Files.Add(TempFile, file.FullName);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Deletes only the temp copies and never touches the installed files.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var file in Files)
                {
                    try
                    {
                        File.Delete(file.Key);
                    }
                    catch { }
                }
            }
            catch { }
        }

        internal void Backup()
        {
            try
            {
                foreach (var file in Files)
                {
                    try
                    {
                        File.Copy(file.Value, file.Key, true);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Recreates the target folder first, because an uninstall may have deleted it.
        /// </summary>
        internal void Restore()
        {
            try
            {
                foreach (var file in Files)
                {
                    try { Directory.CreateDirectory(Path.GetDirectoryName(file.Value)); } catch { }
                    try { File.Copy(file.Key, file.Value, true); } catch { }
                }
            }
            catch { }
        }
    }
}
