using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace RallaVex.Tests
{
    public class RulesTests
    {
        [Fact]
        public void ZipStorerExtractsFromTheStartAndKeepsExcludedFiles()
        {
            string target = Path.Combine(Machine.Home, "zip");
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "DalroNoPluginRDP.dll"), "kept");
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var name in new[] { "Robot/a.txt", "DalroNoPluginRDP.dll", "Robot/Sub/b.txt" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), Encoding.UTF8)) writer.Write(name);
            }

            var progress = new System.Collections.Generic.List<int>();
            ZipStorer.ExtractZip(stream, target, progress.Add);

            Assert.Equal(new[] { 33, 66, 100 }, progress);
            Assert.Equal("Robot/Sub/b.txt", File.ReadAllText(Path.Combine(target, "Robot", "Sub", "b.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "DalroNoPluginRDP.dll")));
        }

        [Fact]
        public void CommandLineSwitchesIgnoreCaseAndPrefixAndSkipTheProgramPath()
        {
            ClassCommandLine.Silent = ClassCommandLine.SilentMsi = ClassCommandLine.Uninstall = ClassCommandLine.All =
                ClassCommandLine.Current = ClassCommandLine.Unattended = ClassCommandLine.Attended = false;

            ClassCommandLine.Parse(new[] { "/uninstall", "-SILENTMSI", "/All", "-unattended", "/unknown" });

            Assert.True(ClassCommandLine.Silent && ClassCommandLine.All && ClassCommandLine.Unattended);
            Assert.False(ClassCommandLine.Uninstall || ClassCommandLine.SilentMsi || ClassCommandLine.Current || ClassCommandLine.Attended);
        }

        [Fact]
        public void BackupRestoresOnlyUserFilesLongerThanFiveBytes()
        {
            Machine.Reset();
            string license = Path.Combine(Machine.InstallPath, "Robot", "license.dat");
            string setting = Path.Combine(Machine.InstallPath, "Robot", "Setting", "setting.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(setting));
            File.WriteAllText(license, "123456");
            File.WriteAllText(setting, "12345");

            var backup = new ClassBackupControl(ClassBackupControl.BackupCreatorEnum.Install);
            backup.Backup();
            Directory.Delete(Path.Combine(Machine.InstallPath, "Robot"), true);
            backup.Restore();
            backup.Dispose();

            Assert.Equal("123456", File.ReadAllText(license));
            Assert.False(File.Exists(setting));
        }
    }
}
