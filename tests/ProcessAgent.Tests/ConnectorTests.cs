using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Sherpa.RemoteDebug;
using Xunit;

namespace ProcessAgent.Tests
{
    public class ConnectorTests
    {
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static void WriteRobotSetting(string server, string robot)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ClassSetting.FileRobotSetting));
            File.WriteAllText(ClassSetting.FileRobotSetting, $"[Main]\nOrkestrServer = {Base64(server)}\nOrkestrRobotId = {Base64(robot)}\n");
        }

        [Fact]
        public void ConnectorStartedByTheAgentStopsBeforeAnyHeartbeat()
        {
            using (var server = new HeartbeatServer())
            {
                WriteRobotSetting(server.Address, "3f2504e0-4f89-11d3-9a0c-0305e82c3301");
                string agent = typeof(ConnectorHost).Assembly.Location;
                using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{agent}\" -serverdebug") { UseShellExecute = false }))
                {
                    Assert.True(process.WaitForExit(30000));
                    // Mono reports session 0, which the connector leaves at once (2); in a desktop
                    // session it stops at the licence check (3).
                    Assert.Equal(Process.GetCurrentProcess().SessionId <= 0 ? 2 : ConnectorHost.LicenseRefused, process.ExitCode);
                }
                Assert.Empty(server.Beats);
            }
        }

        [Fact]
        public void LicenceFilesThatCanNotBeVerifiedAreRefused()
        {
            string robot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "ProcessAgent.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(robot));
            Assert.False(ClassRegister.VerifyExistingLocalLicense(robot));
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(robot), "license.dat"), "LICENSE-0000-0000");
            Assert.False(ClassRegister.VerifyExistingLocalLicense(robot));
            Assert.Equal("", ClassRegister.ExistingLicensePrefix);
        }

        [Fact]
        public void RobotSettingsAreReadWhereTheInstallerWritesThem()
        {
            WriteRobotSetting("https://orkestr.example:8443", "robot-guid");
            var setting = new ClassSetting();
            setting.LoadRobotSetting();
            Assert.Equal(("https://orkestr.example:8443", "robot-guid"), (setting.OrkestrServer, setting.OrkestrRobotId));

            string profiles = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");
            key.SetValue("ProfilesDirectory", profiles);
            try
            {
                Assert.Equal(Path.Combine(profiles, Environment.UserName, "AppData", "Roaming", "Zenrato RPA Data", "Setting", "setting.ini"), ClassSetting.FileRobotSetting);
                setting = new ClassSetting();
                setting.LoadRobotSetting();
                Assert.Equal("", setting.OrkestrServer);
            }
            finally
            {
                key.DeleteValue("ProfilesDirectory");
            }
        }

        [Fact]
        public void HostBeatsOnAPeriodUntilStoppedAndOnlyBehindTheLicence()
        {
            var profile = new ConnectorProfile("http://127.0.0.1:1/", "robot");
            var statuses = new List<int>();
            using (var host = new ConnectorHost(profile, "robot.exe", file => false, status => { statuses.Add(status); return null; }))
                Assert.Equal(ConnectorHost.LicenseRefused, host.Run(CancellationToken.None));
            Assert.Empty(statuses);

            var stop = new CancellationTokenSource();
            var host2 = new ConnectorHost(profile, "robot.exe", file => file == "robot.exe", status =>
            {
                statuses.Add(status);
                if (statuses.Count == 1) throw new InvalidOperationException("server down");
                if (statuses.Count == 3) stop.Cancel();
                return new Dictionary<string, object>();
            }) { Period = TimeSpan.FromMilliseconds(50) };
            Assert.Equal(0, host2.Run(stop.Token));
            Assert.Equal(new[] { 1, 1, 2 }, statuses);
            host2.Dispose();
            host2.Dispose();
        }

        [Fact]
        public void HeartbeatPostsTheRobotFormWithBasicAuthorization()
        {
            using (var server = new HeartbeatServer())
            {
                var heartbeat = typeof(ConnectorHost).Assembly.GetType("ProcessAgent.ServerDebugConnector").GetMethod("Heartbeat", BindingFlags.NonPublic | BindingFlags.Static);
                var answer = (Dictionary<string, object>)heartbeat.Invoke(null, new object[] { new ConnectorProfile(server.Address + "orkestr/", "robot-1"), 2 });

                Assert.Equal(true, answer["ok"]);
                var beat = server.Beats.Take();
                Assert.Equal("/orkestr/api/robot/heartbeat", beat.path);
                Assert.Equal("Basic " + Base64("robot-1"), beat.authorization);
                Assert.Equal(("robot-1", "2", "1", "0", Environment.MachineName), (beat.form["RobotGUID"], beat.form["Status"], beat.form["ServerDebugProtocol"], beat.form["LicenseExpiration"], beat.form["Machine"]));
            }
        }

        [Fact]
        public void STATaskRunsOnAnSTAThreadAndFaultsOnThrow()
        {
            Assert.Equal(ApartmentState.STA, STATask.Run(() => Thread.CurrentThread.GetApartmentState()).Result);
            int ran = 0;
            STATask.Run(() => { ran = 1; }).Wait();
            Assert.Equal(1, ran);
            var faulted = STATask.Run(new Func<int>(() => throw new InvalidOperationException("no")));
            Assert.Equal("no", Assert.Throws<AggregateException>(() => faulted.Wait()).InnerException.Message);
            Assert.True(STATask.Run(new Action(() => throw new InvalidOperationException("no"))).ContinueWith(t => t.IsFaulted).Result);
        }
    }
}
