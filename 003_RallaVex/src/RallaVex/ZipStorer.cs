using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace RallaVex
{
    internal static class ZipStorer
    {
        /// <summary>
        /// Extracts the whole archive into path, overwriting files, and reports 0..100 percent
        /// after each entry. The stream is read from its start wherever it stands. A file named in
        /// Const.ExcludeUpdateFiles that already exists is left untouched.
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
                    }
                    done++;
                    progress?.Invoke(done * 100 / count);
                }
            }
        }
    }
}
