using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace RallaVex
{
    internal static class ZipStorer
    {
        /// <summary>
        /// Extracts the whole archive into path, overwriting files, and reports 0..100 percent
        /// after each entry. The stream is read from its start wherever it stands. A file named in
        /// Const.ExcludeUpdateFiles that already exists is left untouched. On Unix a file gets the
        /// mode that its entry holds, where it holds one.
        /// </summary>
        internal static void ExtractZip(Stream stream, string path, Action<int> progress)
        {
            stream.Position = 0;
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                int count = archive.Entries.Count;
                int done = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(path, entry.FullName.Replace('\\', '/'));

                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                        Directory.CreateDirectory(target);
                    else if (!(Const.ExcludeUpdateFiles.Contains(entry.Name) && File.Exists(target)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        int mode = (entry.ExternalAttributes >> 16) & 0xFFF;
                        if (mode != 0 && Environment.OSVersion.Platform == PlatformID.Unix) chmod(target, mode);
                    }
                    done++;
                    progress?.Invoke(done * 100 / count);
                }
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);
    }
}
