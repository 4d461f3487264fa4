using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace RallaVex.Tests
{
    public class InstallerTests
    {
        private static async Task Install()
        {
            var done = new ManualResetEventSlim();
            Program.cWork.CurrentState = ClassWork.StateEnum.ProgressInstall;
            await Program.cWork.StartInstall(done.Set);
            Assert.True(done.Wait(30000));
        }

        private static string TaskFile(string name) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler", name + ".task");

        [Fact]
        public async Task InstallThenStartOnInstalledProductAndUninstall()
        {
            Machine.Reset();
            string userFile = Path.Combine(Machine.InstallPath, "Robot", "Setting", "setting.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(userFile));
            File.WriteAllText(userFile, "[Main]\nkept=1");

            await Install();

            string path = Machine.InstallPath;
            Assert.True(File.Exists(Path.Combine(path, "Robot", "ProcessAgent.ico")));
            Assert.True(File.Exists(Path.Combine(path, "RallaVex.exe")));
            Assert.Equal("[Main]\nkept=1", File.ReadAllText(userFile));
            var entry = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Const.UninstallGuid);
            Assert.Equal("\"" + Path.Combine(path, "RallaVex.exe") + "\" /uninstall", entry.GetValue("UninstallString"));
            Assert.Equal("ZenratoRPA_Robot_File", Registry.CurrentUser.OpenSubKey(@"Software\Classes\.robot").GetValue(null));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Google\Chrome\NativeMessagingHosts\processagent.sherparpa"));
            Assert.Contains("TargetPath=" + Path.Combine(path, Const.MainFile2),
                File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Sherpa Assistant.lnk")));
            string task = TaskFile("ZenratoRPALogon" + ClassSystem.TrimAll(Environment.UserName));
            Assert.Contains("-startrdpclient", File.ReadAllText(task));
            Assert.Equal(path, Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RallaVex").GetValue("LastInstallPath"));
            Assert.Equal(Const.DefaultLanguage, Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZenratoRPA").GetValue("DefaultLanguage"));

            // The next start finds the product and leads to the uninstall screen.
            Program.cWork = new ClassWork();
            Program.cWork.Initialize();
            Assert.Equal(ClassWork.StateEnum.Startup, Program.cWork.CurrentState);
            Assert.True(ClassHelper.NeedUninstall());

            Directory.CreateDirectory(Path.Combine(path, "Images"));
            Directory.CreateDirectory(Path.Combine(path, "Images.old"));
            var done = new ManualResetEventSlim();
            await Program.cWork.StartUninstall(done.Set);
            Assert.True(done.Wait(30000));
            Assert.False(File.Exists(Path.Combine(path, "Robot", "ProcessAgent.ico")));
            Assert.True(File.Exists(userFile));
            Assert.Equal((true, false), (Directory.Exists(Path.Combine(path, "Images")), Directory.Exists(Path.Combine(path, "Images.old"))));
            Assert.False(File.Exists(task));
            Assert.False(ClassHelper.NeedUninstall());
            Assert.False(Program.cWork.GetIsAlreadyInstall());
        }

        [Fact]
        public async Task CancelDuringInstallRollsBack()
        {
            Machine.Reset();
            var done = new ManualResetEventSlim();
            ClassWork.InstallProgressHandler onProgress = (text, value) =>
            {
                if (text.StartsWith("Восстанавливаем")) Program.cWork.BreakInstall(done.Set);
            };
            Program.cWork.InstallProgress += onProgress;
            Program.cWork.CurrentState = ClassWork.StateEnum.ProgressInstall;
            await Program.cWork.StartInstall(null);
            Program.cWork.InstallProgress -= onProgress;

            Assert.True(done.Wait(30000));
            Assert.False(File.Exists(Path.Combine(Machine.InstallPath, "Robot", "ProcessAgent.ico")));
            Assert.False(ClassHelper.NeedUninstall());
            Program.cWork = new ClassWork();
            Program.cWork.Initialize();
            Assert.Equal(ClassWork.StateEnum.MainScreen, Program.cWork.CurrentState);
        }

        /// <summary>
        /// Runs the installer as its own process in a profile of its own (HOME and Mono registry).
        /// </summary>
        private static void Run(string exe, string arguments, string home)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "machine");
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// A value of that profile's current-user registry, read from Mono's registry files.
        /// </summary>
        private static string RegistryValue(string home, string key, string name)
        {
            string file = Path.Combine(home, ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            if (!File.Exists(file)) return null;
            return XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name)?.Value;
        }

        private static string NewHome() => Directory.CreateDirectory(Path.Combine(Machine.Home, Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void SilentInstallAndTheWrittenUninstallCommand()
        {
            string home = NewHome();
            string path = Path.Combine(home, ".config", Const.MainPath);

            Run(typeof(Program).Assembly.Location, "/silent /current /attended", home);
            Assert.True(File.Exists(Path.Combine(path, "Robot", "ProcessAgent.ico")));
            string uninstallKey = @"software\microsoft\windows\currentversion\uninstall\" + Const.UninstallGuid;
            Assert.Equal("\"" + Path.Combine(path, "RallaVex.exe") + "\" /uninstall", RegistryValue(home, uninstallKey, "UninstallString"));
            // The installed agent's table detector keeps its execute bit: it starts and asks for its arguments.
            using (var detector = Process.Start(new ProcessStartInfo(Path.Combine(path, "Robot", "TableDetectorCV", "TableDetector")) { UseShellExecute = false, RedirectStandardError = true }))
            {
                Assert.True(detector.WaitForExit(30000));
                Assert.Equal(2, detector.ExitCode);
            }

            Run(Path.Combine(path, "RallaVex.exe"), "/silent /uninstall", home);
            Assert.False(File.Exists(Path.Combine(path, "Robot", "ProcessAgent.ico")));
            Assert.Null(RegistryValue(home, uninstallKey, "UninstallString"));

            // The payload can't be unpacked (a file stands where the install folder goes): nothing is recorded as installed.
            Directory.Delete(path, true);
            File.WriteAllText(path, "not a folder");
            Run(typeof(Program).Assembly.Location, "/silent /current /attended", home);
            Assert.Equal("", RegistryValue(home, @"SOFTWARE\RallaVex", "LastInstallPath"));
        }

        [Fact]
        public void SilentAllUsersUnattendedRegistersTheGroupTask()
        {
            string home = NewHome();
            string task = Path.Combine(home, ".local", "share", "TaskScheduler", "ZenratoRPALogonUsers.task");

            Run(typeof(Program).Assembly.Location, "/silent /all /unattended", home);
            Assert.Contains("-startunattended", File.ReadAllText(task));
            string robot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Const.MainPath, "Robot");
            Assert.True(File.Exists(Path.Combine(robot, "ProcessAgent.ico")));
            Assert.Equal(("False", "False"), (RegistryValue(home, @"SOFTWARE\RallaVex", "LastIsCurrentUser"), RegistryValue(home, @"SOFTWARE\RallaVex", "LastIsAttended")));
            File.WriteAllText(Path.Combine(robot, "license.dat"), "licence");

            // The uninstall takes the recorded scope: the all-users task goes and the licence file stays.
            Run(typeof(Program).Assembly.Location, "/silent /uninstall", home);
            Assert.False(File.Exists(task));
            Assert.Equal("licence", File.ReadAllText(Path.Combine(robot, "license.dat")));
            File.Delete(Path.Combine(robot, "license.dat"));
        }
    }
}
